/*
 * Builds and edits the body, model and master prefabs: the body is a copy of the stock survivor
 * body carrying the bundle's model, with its hurt box, character model, state machines and hitbox
 * groups set up here.
 */
using System;
using System.Linq;
using EntityStates;
using PatrickMod.Modules.Characters;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace PatrickMod.Modules
{
    internal static class Prefabs
    {
        /// <summary>
        /// A copy of the stock survivor body under the body name, its model swapped for a copy of
        /// the given model. Stats the body info leaves unset keep the stock body's values.
        /// </summary>
        internal static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
        {
            GameObject stockBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            GameObject newBody = PrefabAPI.InstantiateClone(stockBody, bodyInfo.bodyName, true);

            ModelLocator modelLocator = newBody.GetComponent<ModelLocator>();
            UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            GameObject model = PrefabAPI.InstantiateClone(modelPrefab, modelPrefab.name, false);
            model.transform.SetParent(modelLocator.modelBaseTransform, false);
            modelLocator.modelTransform = model.transform;

            CharacterBody body = newBody.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body.defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            if (bodyInfo.maxHealth.HasValue) body.baseMaxHealth = bodyInfo.maxHealth.Value;
            if (bodyInfo.healthRegen.HasValue) body.baseRegen = bodyInfo.healthRegen.Value;
            if (bodyInfo.armor.HasValue) body.baseArmor = bodyInfo.armor.Value;
            if (bodyInfo.moveSpeed.HasValue) body.baseMoveSpeed = bodyInfo.moveSpeed.Value;
            if (bodyInfo.jumpPower.HasValue) body.baseJumpPower = bodyInfo.jumpPower.Value;
            if (bodyInfo.jumpCount.HasValue) body.baseJumpCount = bodyInfo.jumpCount.Value;

            SetupHurtBoxes(model, newBody);
            Content.AddCharacterBodyPrefab(newBody);
            return newBody;
        }

        /// <summary>
        /// One main hurt box on the model, a trigger capsule the size of the body's capsule.
        /// </summary>
        private static void SetupHurtBoxes(GameObject model, GameObject bodyPrefab)
        {
            CapsuleCollider bodyCapsule = bodyPrefab.GetComponent<CapsuleCollider>();
            GameObject hurtBoxObject = new GameObject("MainHurtbox");
            hurtBoxObject.transform.SetParent(model.transform, false);
            hurtBoxObject.transform.localPosition = Vector3.up * bodyCapsule.height * 0.5f;
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider capsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            capsule.height = bodyCapsule.height;
            capsule.radius = bodyCapsule.radius;
            capsule.isTrigger = true;

            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>() ?? model.AddComponent<HurtBoxGroup>();
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new HurtBox[] { hurtBox };
            group.mainHurtBox = hurtBox;
        }

        /// <summary>
        /// The model's CharacterModel, added when missing, with one renderer info per custom
        /// renderer info whose child carries a renderer.
        /// </summary>
        internal static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customRendererInfos)
        {
            Transform model = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
            CharacterModel characterModel = model.GetComponent<CharacterModel>() ?? model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = bodyPrefab.GetComponent<CharacterBody>();
            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            characterModel.baseRendererInfos = customRendererInfos.Select(info =>
            {
                Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Warning("Patrick: no renderer on child '" + info.childName + "' of " + model.name);
                    return (CharacterModel.RendererInfo?)null;
                }
                Material material = info.material ? info.material : renderer.sharedMaterial;
                renderer.sharedMaterial = material;
                return new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = material,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                };
            }).Where(info => info.HasValue).Select(info => info.Value).ToArray();
            return characterModel;
        }

        internal static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(machine);
            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkMachine)
                networkMachine.stateMachines = new EntityStateMachine[0];
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
                setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
                deathBehavior.idleStateMachine = new EntityStateMachine[0];
        }

        /// <summary>
        /// The body's main machine: it also becomes the one the death state, stuns and freezes run
        /// on.
        /// </summary>
        internal static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initalStateType)
        {
            EntityStateMachine machine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initalStateType, false, false);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
                deathBehavior.deathStateMachine = machine;
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
                setStateOnHurt.targetStateMachine = machine;
        }

        /// <summary>
        /// A state machine that idles when no state types are given. The two flags put it among
        /// the machines set to idle on death and on a stun or freeze.
        /// </summary>
        internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initalStateType, bool addToHurt, bool addToDeath)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initalStateType ?? typeof(Idle));

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkMachine)
                networkMachine.stateMachines = networkMachine.stateMachines.Append(machine).ToArray();
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (addToHurt && setStateOnHurt)
                setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (addToDeath && deathBehavior)
                deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();
            return machine;
        }

        /// <summary>
        /// A hitbox group on the model made of the named ChildLocator child, which gets the HitBox.
        /// </summary>
        internal static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitboxChildNames.Select(childName =>
            {
                Transform child = childLocator.FindChild(childName);
                return child.GetComponent<HitBox>() ?? child.gameObject.AddComponent<HitBox>();
            }).ToArray();
        }

        /// <summary>
        /// A copy of the stock monster master that spawns this body and has no skill drivers yet.
        /// </summary>
        internal static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            GameObject masterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterObject.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            foreach (AISkillDriver driver in masterObject.GetComponents<AISkillDriver>())
                UnityEngine.Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }
    }
}
