// Stand-in for the game Risk of Rain 2: the stock assets PatrickMod loads by resource path or
// address (a survivor body and master, a few monster bodies, survivors with item display rules,
// the grenade and an enemy projectile, the heal pack, effects, buffs, pod and crosshair), built
// plainly in code with blank meshes. They live outside the scene, as prefabs.
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static class StockContent
    {
        private static Dictionary<string, Object> assets;
        private static readonly List<GameObject> bodies = new List<GameObject>();
        private static readonly List<GameObject> masters = new List<GameObject>();

        /// <summary>Names of the stock monster bodies the host can spawn.</summary>
        public static readonly string[] MonsterBodies = { "LemurianBody", "BeetleBody", "GolemBody", "BeetleQueen2Body" };

        internal static Object Load(string path)
        {
            Build();
            return assets.TryGetValue(path, out var asset) ? asset : null;
        }

        internal static ContentPack Pack()
        {
            Build();
            var pack = new ContentPack { identifier = "RoR2.BaseContent" };
            pack.bodyPrefabs.Add(bodies.ToArray());
            pack.masterPrefabs.Add(masters.ToArray());
            return pack;
        }

        private static void Build()
        {
            if (assets != null) return;
            assets = new Dictionary<string, Object>();
            foreach (var loose in new[] { LayerIndex.projectile, LayerIndex.pickups, LayerIndex.debris })
                foreach (var other in new[] { LayerIndex.playerBody, LayerIndex.enemyBody, LayerIndex.entityPrecise, LayerIndex.projectile, LayerIndex.pickups, LayerIndex.debris })
                    Physics.IgnoreLayerCollision(loose.intVal, other.intVal);

            Body("CommandoBody", 110f, 12f, 0f, 7f, 1.8f, 0.5f, 1, true);
            Body("HuntressBody", 90f, 12f, 0f, 7f, 1.8f, 0.5f, 1, true);
            Body("LoaderBody", 160f, 12f, 20f, 7f, 1.9f, 0.6f, 1, true);
            Body("LemurianBody", 80f, 11f, 0f, 6f, 2f, 0.6f, 1, false);
            Body("BeetleBody", 80f, 12f, 0f, 6f, 1.4f, 0.6f, 1, false);
            Body("GolemBody", 480f, 20f, 0f, 6f, 4f, 1.2f, 1, false);
            Body("BeetleQueen2Body", 2100f, 25f, 0f, 6f, 6f, 3f, 1, false).GetComponent<CharacterBody>().isChampion = true;
            ItemDisplays();

            var master = Prefab("CommandoMonsterMaster");
            master.AddComponentInternal(typeof(CharacterMaster));
            master.AddComponentInternal(typeof(BaseAI));
            var driver = (AISkillDriver)master.AddComponentInternal(typeof(AISkillDriver));
            // The master gets one AI skill driver in this stub; the game's CommandoMonsterMaster
            // carries several drivers for its different skills and movement.
            driver.customName = "Shoot";
            ((CharacterMaster)master.GetComponent(typeof(CharacterMaster))).bodyPrefab = (GameObject)assets["Prefabs/CharacterBodies/CommandoBody"];
            masters.Add(master);
            assets["Prefabs/CharacterMasters/CommandoMonsterMaster"] = master;

            assets["Prefabs/NetworkedObjects/SurvivorPod"] = Prefab("SurvivorPod");
            assets["Prefabs/Crosshair/StandardCrosshair"] = Prefab("StandardCrosshair");
            Projectiles();
            HealPack();
            Effects();
            assets["BuffDefs/ArmorBoost"] = new BuffDef { name = "bdArmorBoost", iconSprite = new Sprite { name = "texBuffGenericShield" } };
            assets["BuffDefs/Slow50"] = new BuffDef { name = "bdSlow50", iconSprite = new Sprite { name = "texBuffSlow50Icon" } };
        }

        private static GameObject Prefab(string name, GameObject parent = null)
        {
            var go = new GameObject(name, false);
            if (parent) { go.transform.parentTransform = parent.transform; parent.transform.children.Add(go.transform); }
            return go;
        }

        private static T Add<T>(GameObject go) where T : Component => (T)go.AddComponentInternal(typeof(T));

        private static GameObject Body(string name, float health, float damage, float armor, float speed, float height, float radius, int jumps, bool survivor)
        {
            var root = Prefab(name);
            root.layer = survivor ? LayerIndex.playerBody.intVal : LayerIndex.enemyBody.intVal;
            var body = Add<CharacterBody>(root);
            body.baseMaxHealth = health; body.baseDamage = damage; body.baseArmor = armor; body.baseMoveSpeed = speed; body.baseJumpCount = jumps;
            body.levelMaxHealth = health * 0.3f; body.levelDamage = damage * 0.2f;
            if (!survivor) body.baseRegen = 0f;
            body.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            Add<TeamComponent>(root);
            Add<HealthComponent>(root);
            var capsule = Add<CapsuleCollider>(root);
            capsule.height = height; capsule.radius = radius;
            var kcc = Add<KinematicCharacterMotor>(root);
            kcc.Capsule = capsule;
            Add<CharacterMotor>(root).Motor = kcc;
            Add<Rigidbody>(root).isKinematic = true;
            Add<InputBankTest>(root);
            var direction = Add<CharacterDirection>(root);
            var locator = Add<ModelLocator>(root);
            Add<SkillLocator>(root);
            var bodyMachine = Add<EntityStateMachine>(root);
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(survivor ? typeof(SpawnTeleporterState) : typeof(GenericCharacterMain));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = Add<EntityStateMachine>(root);
            // The Weapon machine gets no main or initial state type in this stub; the game's
            // Commando body sets both to the Idle state.
            weapon.customName = "Weapon";
            Add<NetworkStateMachine>(root).stateMachines = new[] { bodyMachine, weapon };
            var hurt = Add<SetStateOnHurt>(root);
            hurt.targetStateMachine = bodyMachine; hurt.idleStateMachine = new[] { weapon };
            hurt.canBeStunned = !survivor;
            var death = Add<CharacterDeathBehavior>(root);
            death.deathStateMachine = bodyMachine; death.idleStateMachine = new[] { weapon };
            Add<SfxLocator>(root).landingSound = "Play_char_land";

            var modelBase = Prefab("ModelBase", root);
            modelBase.transform.localPosition = Vector3.down * height * 0.5f;
            var model = Prefab("mdl" + name.Replace("Body", ""), modelBase);
            // The Animator here has no controller, unlike the game's survivor and monster models,
            // which carry animator controllers with their animation states.
            Add<Animator>(model);
            // The CharacterModel is left without renderer infos in this stub, while the game's
            // models list their renderers and default materials in it.
            Add<CharacterModel>(model);
            var group = Add<HurtBoxGroup>(model);
            var hurtBoxObject = Prefab("HurtBox", model);
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBoxObject.transform.localPosition = Vector3.up * height * 0.5f;
            var hurtCapsule = Add<CapsuleCollider>(hurtBoxObject);
            hurtCapsule.height = height; hurtCapsule.radius = radius; hurtCapsule.isTrigger = true;
            var hurtBox = Add<HurtBox>(hurtBoxObject);
            hurtBox.healthComponent = (HealthComponent)root.GetComponent(typeof(HealthComponent));
            hurtBox.hurtBoxGroup = group;
            group.hurtBoxes = new[] { hurtBox }; group.mainHurtBox = hurtBox;
            var childLocator = Add<ChildLocator>(model);
            var pairs = new List<ChildLocator.NameTransformPair>();
            // The ChildLocator gets only these seven children, each an empty object at a position
            // scaled by the capsule height. The game's models name many more children, such as
            // Commando's muzzle points.
            foreach (var (bone, pos) in new[] { ("Head", new Vector3(0f, height * 0.9f, 0f)), ("Chest", new Vector3(0f, height * 0.65f, 0.1f)),
                ("Pelvis", new Vector3(0f, height * 0.45f, 0f)), ("HandL", new Vector3(-0.5f, height * 0.45f, 0f)), ("HandR", new Vector3(0.5f, height * 0.45f, 0f)),
                ("UpperArmR", new Vector3(0.35f, height * 0.7f, 0f)), ("CalfL", new Vector3(-0.2f, height * 0.15f, 0f)) })
            {
                var b = Prefab(bone, model);
                b.transform.localPosition = pos;
                b.transform.localRotation = Quaternion.Euler(0f, 0f, bone.EndsWith("L") ? 90f : 0f);
                pairs.Add(new ChildLocator.NameTransformPair { name = bone, transform = b.transform });
            }
            childLocator.transformPairs = pairs.ToArray();
            locator.modelTransform = model.transform; locator.modelBaseTransform = modelBase.transform;
            direction.targetTransform = modelBase.transform;

            bodies.Add(root);
            assets["Prefabs/CharacterBodies/" + name] = root;
            return root;
        }

        /// <summary>Parented-prefab display rules on the stock survivors, with blank meshes of differing sizes; some known only by address.</summary>
        private static void ItemDisplays()
        {
            GameObject Display(string name, Vector3 size)
            {
                var go = Prefab(name);
                var meshObject = Prefab("mesh", go);
                // Each display mesh carries only bounds of the given size and no vertices. The
                // game's item display prefabs carry modelled meshes and their own materials.
                Add<MeshFilter>(meshObject).sharedMesh = new Mesh { name = name + "Mesh", bounds = new Bounds(Vector3.zero, size) };
                Add<MeshRenderer>(meshObject);
                return go;
            }
            ItemDisplayRule Rule(GameObject prefab, string child, string address = null) => new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = address == null ? prefab : null,
                followerPrefabAddress = address == null ? null : new AssetReferenceGameObject(address),
                childName = child, localPos = new Vector3(0f, 0.1f, 0f), localAngles = new Vector3(0f, 90f, 0f), localScale = Vector3.one * 0.3f
            };
            var items = new Dictionary<string, ItemDef>();
            ItemDisplayRuleSet.KeyAssetRuleGroup Group(string key, params ItemDisplayRule[] rules) => new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = items.TryGetValue(key, out var item) ? item : items[key] = new ItemDef { name = key },
                displayRuleGroup = new DisplayRuleGroup { rules = rules }
            };

            var mushroom = Display("DisplayMushroom", new Vector3(0.4f, 0.3f, 0.4f));
            Addressables.Register("RoR2/Base/Mushroom/DisplayMushroom.prefab", mushroom);
            var bear = new ItemDef { name = "Bear" };
            Addressables.Register("RoR2/Base/Bear/Bear.asset", bear);

            void Set(string bodyName, params ItemDisplayRuleSet.KeyAssetRuleGroup[] groups)
            {
                var model = ((GameObject)assets["Prefabs/CharacterBodies/" + bodyName]).GetComponentInChildren<CharacterModel>(true);
                model.itemDisplayRuleSet = new ItemDisplayRuleSet { name = "idrs" + bodyName.Replace("Body", ""), keyAssetRuleGroups = groups };
            }
            Set("CommandoBody",
                Group("CritGlasses", Rule(Display("DisplayGlasses", new Vector3(0.6f, 0.2f, 0.1f)), "Head")),
                Group("Syringe", Rule(Display("DisplaySyringeCluster", new Vector3(0.2f, 0.8f, 0.2f)), "UpperArmR")),
                Group("Hoof", Rule(Display("DisplayHoof", new Vector3(0.3f, 0.3f, 0.5f)), "CalfL")),
                Group("Medkit", Rule(Display("DisplayMedkit", new Vector3(0.5f, 0.4f, 0.2f)), "Pelvis")),
                Group("ArmorPlate", Rule(Display("DisplayRepulsionArmorPlate", new Vector3(0.8f, 0.8f, 0.1f)), "Chest"),
                    new ItemDisplayRule { ruleType = ItemDisplayRuleType.LimbMask, limbMask = LimbFlags.Head }),
                Group("Mushroom", Rule(null, "Head", "RoR2/Base/Mushroom/DisplayMushroom.prefab")),
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAssetAddress = new AssetReference("RoR2/Base/Bear/Bear.asset"),
                    displayRuleGroup = new DisplayRuleGroup { rules = new[] { Rule(Display("DisplayBear", new Vector3(0.5f, 0.6f, 0.4f)), "Chest") } }
                });
            Set("HuntressBody",
                Group("CritGlasses", Rule(Display("DisplayGlassesHuntress", new Vector3(0.5f, 0.2f, 0.1f)), "Head")),
                Group("Clover", Rule(Display("DisplayClover", new Vector3(0.3f, 0.3f, 0.05f)), "Head")));
            Set("LoaderBody",
                Group("FireRing", Rule(Display("DisplayFireRing", new Vector3(0.6f, 0.6f, 0.1f)), "HandL")),
                Group("Feather", Rule(Display("DisplayFeather", new Vector3(0.1f, 0.6f, 0.05f)), "Head")));
        }

        private static void Projectiles()
        {
            GameObject Projectile(string name, bool gravity, float speed, bool updateAfterFiring, float blastRadius)
            {
                var go = Prefab(name);
                go.layer = LayerIndex.projectile.intVal;
                var rb = Add<Rigidbody>(go); rb.useGravity = gravity;
                Add<SphereCollider>(go).radius = 0.3f;
                var controller = Add<ProjectileController>(go);
                controller.teamFilter = (TeamFilter)go.GetComponent(typeof(TeamFilter));
                // The ghost is an empty object with no ProjectileGhostController or visuals,
                // unlike the game's projectile ghosts.
                controller.ghostPrefab = Prefab(name.Replace("Projectile", "") + "Ghost");
                controller.startSound = "Play_" + name;
                Add<ProjectileDamage>(go);
                var simple = Add<ProjectileSimple>(go); simple.desiredForwardSpeed = speed; simple.updateAfterFiring = updateAfterFiring;
                Add<ProjectileImpactExplosion>(go).blastRadius = blastRadius;
                assets["Prefabs/Projectiles/" + name] = go;
                return go;
            }
            Projectile("CommandoGrenadeProjectile", true, 40f, false, 11f);
            Projectile("LemurianFireball", false, 30f, true, 1f);
        }

        private static void HealPack()
        {
            var root = Prefab("HealPack");
            root.layer = LayerIndex.pickups.intVal;
            var rb = Add<Rigidbody>(root);
            Add<SphereCollider>(root).radius = 0.25f;
            var team = Add<TeamFilter>(root);
            Add<DestroyOnTimer>(root).duration = 20f;
            Add<VelocityRandomOnStart>(root);
            Add<ApplyForceOnStart>(root);
            var trigger = Prefab("PickupTrigger", root);
            var triggerCollider = Add<SphereCollider>(trigger); triggerCollider.isTrigger = true; triggerCollider.radius = 1f;
            var pickup = Add<HealthPickup>(trigger);
            pickup.baseObject = root; pickup.teamFilter = team; pickup.flatHealing = 8f; pickup.fractionalHealing = 0.08f;
            var gravitation = Prefab("GravitationController", root);
            var gravitationCollider = Add<SphereCollider>(gravitation); gravitationCollider.isTrigger = true; gravitationCollider.radius = 6f;
            var gravitate = Add<GravitatePickup>(gravitation);
            gravitate.rigidbody = rb; gravitate.teamFilter = team; gravitate.BodyFlagsWhitelist = CharacterBody.BodyFlags.Mechanical;
            var visual = Prefab("HealPackMesh", root);
            Add<MeshRenderer>(visual).sharedMaterials = new[] { new Material(Shader.Find("Hopoo Games/FX/Cloud Remap")) { name = "matHealPack" } };
            Add<Light>(visual);
            assets["Prefabs/NetworkedObjects/HealPack"] = root;
        }

        private static void Effects()
        {
            GameObject Effect(string name, params (string child, bool sphere)[] particles)
            {
                var go = Prefab(name);
                go.transform.localScale = Vector3.one * 2f;
                Add<EffectComponent>(go);
                Add<DestroyOnTimer>(go).duration = 2f;
                foreach (var (child, sphere) in particles)
                {
                    var p = Prefab(child, go);
                    var system = Add<ParticleSystem>(p);
                    var renderer = (ParticleSystemRenderer)p.GetComponent(typeof(ParticleSystemRenderer));
                    if (sphere) { renderer.renderMode = ParticleSystemRenderMode.Mesh; renderer.mesh = new Mesh { name = "mdlVFXIcosphere", bounds = new Bounds(Vector3.zero, Vector3.one) }; }
                }
                return go;
            }
            assets["Prefabs/Effects/ImpactEffects/ImpactMercSwing"] = Effect("ImpactMercSwing", ("Flash", false));
            assets["Prefabs/Effects/ImpactEffects/AffixWhiteExplosion"] = Effect("AffixWhiteExplosion", ("Sphere", true), ("Flakes", false));
            assets["Prefabs/Effects/ImpactEffects/IceRingExplosion"] = Effect("IceRingExplosion", ("Ring", false));
            Addressables.Register("RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab", Effect("AffixEarthHealExplosion", ("Nova Sphere", true), ("Flash", false)));
        }
    }
}
