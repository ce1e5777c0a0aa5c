using BepInEx.Configuration;
using KinematicCharacterController;
using PatrickMod.Modules;
using PatrickMod.Modules.Characters;
using PatrickMod.Survivors.Patrick.Components;
using PatrickMod.Survivors.Patrick.SkillStates;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using RoR2.Orbs;

namespace PatrickMod.Survivors.Patrick
{
    public class PatrickSurvivor : SurvivorBase<PatrickSurvivor>
    {
        public override string assetBundleName => "patrickbundle";
        public override string bodyName => "PatrickBody";
        public override string masterName => "PatrickMonsterMaster";
        public override string modelPrefabName => "mdlPatrick";
        public override string displayPrefabName => "PatrickDisplay";

        public const string PATRICK_PREFIX = "LLAMA_PATRICK_";

        public override string survivorTokenPrefix => PATRICK_PREFIX;

        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = PATRICK_PREFIX + "NAME",
            subtitleNameToken = PATRICK_PREFIX + "SUBTITLE",
            characterPortrait = assetBundle.LoadAsset<Texture>("texPatrickIcon"),
            bodyColor = new Color(1f, 0.55f, 0.75f),
            sortPosition = 100f,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = PatrickConfig.maxHealth != null ? PatrickConfig.maxHealth.Value : 160f,
            healthRegen = 2.5f,
            armor = 10f,

            moveSpeed = 7f,

            jumpPower = 15f,
            jumpCount = 2,
        };

        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
            new CustomRendererInfo
            {
                childName = "Model",
                material = Materials.LoadMaterial(assetBundle, "matPatrick")
            }
        };

        public override UnlockableDef characterUnlockableDef => PatrickUnlockables.characterUnlockableDef;

        [System.Obsolete("will be deprecated with Hallowed Concepts update. move to using IDRSJson from SampleModder")]
        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        // True once the survivor has been fully registered. False when the asset bundle or its
        // model prefab could not be found and registration was skipped.
        public bool isRegistered { get; private set; }

        public override void Initialize()
        {
            PatrickConfig.Init();

            // Skip registration when the bundle or its model prefab is missing.
            AssetBundle bundle = Asset.LoadAssetBundle(assetBundleName);
            if (bundle == null)
            {
                Log.Warning(
                    "Patrick: asset bundle '" + assetBundleName + "' not found next to the dll " +
                    "(expected <plugin folder>/AssetBundles/" + assetBundleName + "). Patrick will NOT be registered this session.");
                return;
            }
            if (!bundle.Contains(modelPrefabName))
            {
                Log.Warning(
                    "Patrick: asset bundle '" + assetBundleName + "' has no prefab '" + modelPrefabName +
                    "'. Patrick will NOT be registered this session.");
                return;
            }

            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            PatrickUnlockables.Init();

            base.InitializeCharacter();

            PatrickStates.Init();
            PatrickTokens.Init();

            PatrickAssets.Init(assetBundle);
            PatrickBuffs.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();

            AddHooks();

            isRegistered = true;
            Log.Info("Patrick: registered survivor " + bodyName);
        }
        protected override void InitializeDisplayPrefab()
        {
            base.InitializeDisplayPrefab();

            // fall back to a clone of the real model when the bundle has no display prefab
            if (!displayPrefab)
            {
                Log.Warning("Patrick: '" + displayPrefabName + "' missing from bundle; using a clone of " + modelPrefabName + " as the display prefab");
                displayPrefab = PrefabAPI.InstantiateClone(characterModelObject, displayPrefabName, false);

                HurtBox[] boxes = displayPrefab.GetComponentsInChildren<HurtBox>(true);
                for (int i = 0; i < boxes.Length; i++) UnityEngine.Object.DestroyImmediate(boxes[i]);
                HurtBoxGroup[] groups = displayPrefab.GetComponentsInChildren<HurtBoxGroup>(true);
                for (int i = 0; i < groups.Length; i++) UnityEngine.Object.DestroyImmediate(groups[i]);
            }
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();

            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes;

            // Keep the animator updating while the model is off-screen.
            if (characterModelObject.TryGetComponent(out Animator animator))
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
        public void AddHitboxes()
        {
            // The Macho groups are optional: the ChildLocator entries they need only exist once the
            // model prefab has authored MachoBellyHitbox / MachoCartwheelHitbox.
            // Without them the skills still work, just with the normal hitbox.
            AddHitboxGroupIfPresent("BellyGroup", "BellyHitbox", required: true);
            AddHitboxGroupIfPresent("MachoBellyGroup", "MachoBellyHitbox", required: false);

            AddHitboxGroupIfPresent("CartwheelGroup", "CartwheelHitbox", required: true);
            AddHitboxGroupIfPresent("MachoCartwheelGroup", "MachoCartwheelHitbox", required: false);

            // the cartwheel shield stays off here
            ChildLocator childLocator = characterModelObject.GetComponent<ChildLocator>();
            GameObject shield = childLocator ? childLocator.FindChildGameObject("CartwheelShield") : null;
            if (shield) shield.SetActive(false);
        }

        private void AddHitboxGroupIfPresent(string groupName, string childName, bool required)
        {
            ChildLocator childLocator = characterModelObject.GetComponent<ChildLocator>();
            if (childLocator && childLocator.FindChild(childName))
            {
                Prefabs.SetupHitBoxGroup(characterModelObject, groupName, childName);
                return;
            }

            if (required)
                Log.Warning("Patrick: ChildLocator entry '" + childName + "' missing on " + modelPrefabName + "; " + groupName + " attacks will not hit");
            else
                Log.Info("Patrick: optional ChildLocator entry '" + childName + "' missing; the Macho skill falls back to the normal hitbox");
        }

        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your prefab
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main state machine controls what base state the character goes to when there is no player input
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(PatrickMain), typeof(SpawnTeleporterState)); // initialStateType = SpawnTeleporterState

            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");

            var deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
                deathBehavior.deathState = new SerializableEntityStateType(typeof(PatrickDeath));

            var sfxLocator = bodyPrefab.GetComponent<SfxLocator>();
            if (sfxLocator)
                sfxLocator.landingSound = "Play_Patrick_Land";
        }

        public override void InitializeSkills()
        {
            Skills.ClearGenericSkills(bodyPrefab);

            AddPassiveSkill();

            // Initialize Skill Families for the character

            // Primary - LMB Skill
            AddPrimarySkills();

            // Secondary - RMB Skill
            AddSecondarySkills();

            // Utility - Shift Skill
            AddUtilitySkills();

            //Special - R Skill
            AddSpecialSkills();
        }

        private Sprite Icon(string name) => assetBundle.LoadAsset<Sprite>(name);

        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = PATRICK_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = "",
                icon = Icon("texPassiveIcon")
            };
        }

        #region Primary
        private void AddPrimarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            // Belly Bump: stepped two-hit attack
            SteppedSkillDef bellyBump = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo
            (
                "PatrickBellyBump",
                PATRICK_PREFIX + "PRIMARY_BELLYBUMP_NAME",
                PATRICK_PREFIX + "PRIMARY_BELLYBUMP_DESCRIPTION",
                Icon("texPrimaryIcon"),
                new SerializableEntityStateType(typeof(BellyBump)),
                "Weapon",
                true
            ));
            bellyBump.stepCount = 2;
            bellyBump.stepGraceDuration = 0.5f;

            // Macho State 1 - Macho Belly Bump: enhanced two-hit attack (falls back to the normal icon until an upgrade icon is ported)
            SteppedSkillDef machoBellyBump = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo
            (
                "PatrickMachoBellyBump",
                PATRICK_PREFIX + "PRIMARY_MACHOBELLYBUMP_NAME",
                PATRICK_PREFIX + "PRIMARY_MACHOBELLYBUMP_DESCRIPTION",
                Icon("texPrimaryMachoIcon") ?? Icon("texPrimaryIcon"),
                new SerializableEntityStateType(typeof(MachoBellyBump)),
                "Weapon",
                false
            ));
            machoBellyBump.stepCount = 2;
            machoBellyBump.stepGraceDuration = 0.5f;

            Skills.AddPrimarySkills(bodyPrefab, bellyBump, machoBellyBump);
        }
        #endregion

        #region Secondary
        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // Pick Up & Throw
            SkillDef pickUpThrow = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickPickUpThrow",
                skillNameToken = PATRICK_PREFIX + "SECONDARY_PICKUP_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SECONDARY_PICKUP_DESCRIPTION",
                keywordTokens = new string[] { PATRICK_PREFIX + "KEYWORD_GRAB" },
                skillIcon = Icon("texSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(PickUpTarget)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 4.0f,
                baseMaxStock = 1,

                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,

                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // Macho State 1 - Hammer Throw (falls back to the normal icon until the Macho icon is ported)
            SkillDef hammerThrow = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickHammerThrow",
                skillNameToken = PATRICK_PREFIX + "SECONDARY_HAMMER_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SECONDARY_HAMMER_DESCRIPTION",
                keywordTokens = new string[] { PATRICK_PREFIX + "KEYWORD_GRAB" },
                skillIcon = Icon("texSecondaryMachoIcon") ?? Icon("texSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(HammerThrowCharge)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 8.0f,
                baseMaxStock = 1,

                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,

                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            Skills.AddSecondarySkills(bodyPrefab, pickUpThrow, hammerThrow);
        }
        #endregion

        #region Utility
        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Cartwheel
            SkillDef cartwheel = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickCartwheel",
                skillNameToken = PATRICK_PREFIX + "UTILITY_CARTWHEEL_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "UTILITY_CARTWHEEL_DESCRIPTION",
                skillIcon = Icon("texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(Cartwheel)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 6.0f,
                baseMaxStock = 1,

                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = true,

                isCombatSkill = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });

            // Macho State 2 - Macho Cartwheel
            SkillDef machoCartwheel = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickMachoCartwheel",
                skillNameToken = PATRICK_PREFIX + "UTILITY_MACHOCARTWHEEL_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "UTILITY_MACHOCARTWHEEL_DESCRIPTION",
                skillIcon = Icon("texUtilityMachoIcon") ?? Icon("texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(MachoCartwheel)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 8.0f,
                baseMaxStock = 1,

                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = true,

                isCombatSkill = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });

            Skills.AddUtilitySkills(bodyPrefab, cartwheel, machoCartwheel);
        }
        #endregion

        #region Special

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Belly Flop
            SkillDef bellyFlop = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickBellyFlop",
                skillNameToken = PATRICK_PREFIX + "SPECIAL_BELLYFLOP_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SPECIAL_BELLYFLOP_DESCRIPTION",
                keywordTokens = new string[] { "KEYWORD_STUNNING" },
                skillIcon = Icon("texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(BellyFlopStart)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 8.0f,
                baseMaxStock = 1,

                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // Macho State 3 - Macho Headbutt
            SkillDef machoHeadbuttFlop = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickMachoHeadbuttFlop",
                skillNameToken = PATRICK_PREFIX + "SPECIAL_HEADBUTT_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SPECIAL_HEADBUTT_DESCRIPTION",
                keywordTokens = new string[] { "KEYWORD_STUNNING" },
                skillIcon = Icon("texSpecialMachoIcon") ?? Icon("texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(MachoHeadbuttStart)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 10.0f,
                baseMaxStock = 1,

                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            Skills.AddSpecialSkills(bodyPrefab, bellyFlop, machoHeadbuttFlop);
        }
        #endregion

        public override void InitializeSkins()
        {
            AddSkins(prefabCharacterModel);

            // the display prefab has its own CharacterModel, so it gets its own skins
            CharacterModel displayModel = displayPrefab
                ? displayPrefab.GetComponentInChildren<CharacterModel>()
                : null;
            if (displayModel) AddSkins(displayModel);
        }

        // One mesh object per skin; each skin activates only its own mesh.
        private static readonly string[] SkinMeshes = { "PatrickMesh", "NakedMesh", "MustacheMesh", "HungoverMesh" };
        private static readonly (string token, string icon)[] SkinInfo =
        {
            ("DEFAULT_SKIN", "texMainSkin"),
            (PATRICK_PREFIX + "NAKED_SKIN_NAME", "texSkinNaked"),
            (PATRICK_PREFIX + "MUSTACHE_SKIN_NAME", "texSkinMustache"),
            (PATRICK_PREFIX + "HUNGOVER_SKIN_NAME", "texSkinHungover"),
        };

        private void AddSkins(CharacterModel model)
        {
            ModelSkinController controller = model.gameObject.GetComponent<ModelSkinController>()
                ?? model.gameObject.AddComponent<ModelSkinController>();

            if (!model.gameObject.GetComponent<PatrickIdleVariant>())
                model.gameObject.AddComponent<PatrickIdleVariant>();

            CharacterModel.RendererInfo[] defaultRendererinfos = model.baseRendererInfos;

            GameObject[] skinObjects = SkinMeshes.Select(n => model.transform.Find(n) ? model.transform.Find(n).gameObject : null).ToArray();

            List<SkinDef> skins = new List<SkinDef>();

            for (int i = 0; i < SkinInfo.Length; i++)
            {
                // the extra skins need their mesh present on the model; skip the skin otherwise
                if (i > 0 && !skinObjects[i])
                {
                    Log.Warning("Patrick: skin mesh '" + SkinMeshes[i] + "' missing on " + model.name + "; skipping that skin");
                    continue;
                }

                SkinDef skin = Skins.CreateSkinDef(SkinInfo[i].token, Icon(SkinInfo[i].icon) ?? Icon("texMainSkin"), defaultRendererinfos, model.gameObject, null);

                skin.gameObjectActivations = skinObjects.Select((go, k) => new { go, k })
                    .Where(x => x.go)
                    .Select(x => new SkinDef.GameObjectActivation
                    {
                        gameObject = x.go,
                        shouldActivate = x.k == i
                    }).ToArray();

                SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skinDefParams.name = skin.name + "_Params";
                skinDefParams.rendererInfos = skin.rendererInfos;
                skinDefParams.gameObjectActivations = skin.gameObjectActivations.Select(a => new SkinDefParams.GameObjectActivation { gameObject = a.gameObject, shouldActivate = a.shouldActivate }).ToArray();
                skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[0];
                skinDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
                skinDefParams.minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];

                skin.skinDefParams = skinDefParams;

                skins.Add(skin);
            }

            controller.skins = skins.ToArray();
        }

        public override void InitializeCharacterMaster()
        {
            PatrickAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Cartwheel heavily reduces damage taken while rolling
            if (sender.HasBuff(PatrickBuffs.cartwheelArmor))
                args.armorAdd += 80f;

            // Picking up an enemy slows Patrick down.
            if (sender.HasBuff(PatrickBuffs.carryingEnemy))
                args.moveSpeedReductionMultAdd += 0.33333337f;
        }
    }
}
