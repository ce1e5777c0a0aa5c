/*
 * The generic survivor setup a survivor class fills in. Initialize loads the asset bundle and runs
 * InitializeCharacter, which builds the body prefab from the bundle's model and the body info,
 * sets up the character model, the display prefab and the item displays, and registers the
 * survivor. The survivor class supplies the names, the stats and the state machine, skill, skin
 * and master steps.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace PatrickMod.Modules.Characters
{
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public virtual void Initialize()
        {
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            bodyPrefab = Prefabs.CreateBodyPrefab(assetBundle.LoadAsset<GameObject>(modelPrefabName), bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            characterModelObject = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);

            InitializeDisplayPrefab();
            InitializeItemDisplays();
            InitializeSurvivor();
        }

        /// <summary>
        /// The bundle's display prefab, when the bundle has one.
        /// </summary>
        protected virtual void InitializeDisplayPrefab()
        {
            if (assetBundle.Contains(displayPrefabName))
                displayPrefab = assetBundle.LoadAsset<GameObject>(displayPrefabName);
        }

        /// <summary>
        /// An item display rule set on the model, filled by itemDisplays when the survivor has them.
        /// </summary>
        public virtual void InitializeItemDisplays()
        {
            if (!prefabCharacterModel.itemDisplayRuleSet)
            {
                prefabCharacterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
                prefabCharacterModel.itemDisplayRuleSet.name = "idrs" + bodyName;
            }
            if (itemDisplays != null)
            {
                List<ItemDisplayRuleSet.KeyAssetRuleGroup> rules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
                itemDisplays.SetItemDisplayRules(rules);
                prefabCharacterModel.itemDisplayRuleSet.keyAssetRuleGroups = rules.ToArray();
            }
        }

        /// <summary>
        /// The survivor def: tokens from the prefix, the unlockable, the body colour and the sort
        /// position.
        /// </summary>
        protected virtual void InitializeSurvivor()
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = bodyInfo.bodyColor;
            survivorDef.cachedName = bodyName;
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = bodyInfo.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }
}
