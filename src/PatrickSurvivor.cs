/*
 * Registers a playable Risk of Rain 2 survivor from an asset bundle, but only after checking that
 * the bundle and its model prefab exist. Initialize loads config first and stops with a warning
 * when either asset is absent. InitializeCharacter then builds everything in a fixed order:
 * unlockables, base setup, states, tokens, assets and buffs, state machines, skills, skins, AI
 * master, body tweaks and the stat hook. Each step reads the prefab properties (bodyPrefab,
 * characterModelObject, prefabCharacterModel, displayPrefab, assetBundle). Each of the four
 * standard slots holds a normal skill and a macho variant, and a fifth Fruit family feeds
 * PatrickFruitSelection. Missing optional assets mostly lead to warnings and fallbacks rather than
 * exceptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using R2API;
using EntityStates;
using RoR2.Skills;

using PatrickMod.Survivors.Patrick.Components;
using PatrickMod.Survivors.Patrick.SkillStates;
using PatrickMod.Modules;
using PatrickMod.Modules.Characters;

namespace PatrickMod.Survivors.Patrick
{
    /// <summary>
    /// Supplies the names, stats, skills and skins that the generic SurvivorBase setup consumes,
    /// and adds its own body, hitbox, display and stat-hook steps on top.
    /// </summary>
    public class PatrickSurvivor : SurvivorBase<PatrickSurvivor>
    {
        /// <summary>
        /// Shared prefix for every language token built below, such as the name token
        /// LLAMA_PATRICK_NAME. The skin table repeats this prefix literally, so a rename must
        /// change both places.
        /// </summary>
        public const string PATRICK_PREFIX = "LLAMA_PATRICK_";

        public override string assetBundleName => "patrickbundle";
        public override string bodyName => "PatrickBody";
        public override string masterName => "PatrickMonsterMaster";
        public override string modelPrefabName => "mdlPatrick";
        public override string displayPrefabName => "PatrickDisplay";

        public override string survivorTokenPrefix => PATRICK_PREFIX;

        /// <summary>
        /// A new BodyInfo is built on every read. maxHealth falls back to 160 when the config entry
        /// is null, which covers a read before PatrickConfig.Init has assigned it. jumpCount 2
        /// allows one extra jump in the air.
        /// </summary>
        public override BodyInfo bodyInfo { get { return new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = PATRICK_PREFIX + "NAME",
            subtitleNameToken = PATRICK_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texPatrickIcon"),
            bodyColor = new Color(1f, 0.55f, 0.75f),

            sortPosition = 100,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = PatrickConfig.maxHealth != null ? PatrickConfig.maxHealth.Value : 160,
            healthRegen = 2.5f,
            armor = 22f,

            moveSpeed = 7f,
            jumpPower = 15f,
            jumpCount = 2,
        };}}

        /// <summary>
        /// The single renderer entry binds the child named Model to matPatrick. A missing child or
        /// material here affects every skin, because AddSkins copies baseRendererInfos into each
        /// SkinDef.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos { get { return new CustomRendererInfo[]
        {
            new CustomRendererInfo
            {
                childName = "Model",
                material = Materials.LoadMaterial(assetBundle, "matPatrick")
            },
        };}}

        /// <summary>
        /// Returns whatever PatrickUnlockables holds at the moment of the read, so its value
        /// depends on PatrickUnlockables.Init having run.
        /// </summary>
        public override UnlockableDef characterUnlockableDef { get { return PatrickUnlockables.characterUnlockableDef; } }

        // no item displays yet
        [Obsolete("will be deprecated with Hallowed Concepts update. move to using IDRSJson from ExampleModder")]
        public override ItemDisplaysBase itemDisplays => null;

        // objects assigned in Initialize
        public override AssetBundle assetBundle { get; protected set; }
        /// <summary>
        /// These prefab properties are written during setup and read by every later step. Code that
        /// touches them before registration finishes sees unset values.
        /// </summary>
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }
        /// <summary>
        /// Becomes true only at the very end of InitializeCharacter. It stays false when Initialize
        /// returns early or when any setup step before it throws.
        /// </summary>
        public bool isRegistered { get; private set; }

        /// <summary>
        /// Config is loaded before the bundle checks, so the config entries exist even in a session
        /// where the survivor is skipped.
        /// </summary>
        public override void Initialize()
        {
            // load config before registration
            PatrickConfig.Init();

            // tolerant of a missing asset bundle file (or a bundle without the patrick prefab):
            // log a warning and leave survivor registration skipped for this session
            var bundle = Asset.LoadAssetBundle(assetBundleName);
            // A missing bundle returns before base.Initialize, so none of the skills, skins or
            // stat hooks below are set up this session.
            if (bundle == null) {
                Log.Warning("Patrick: asset bundle '" + assetBundleName + "' not found next to the dll (expected <plugin folder>/AssetBundles/" + assetBundleName + "). Patrick will NOT be registered this session.");
                return;
            }

            // Contains checks the model prefab by name. If it fails, registration is skipped the
            // same way as for a missing bundle.
            if (!bundle.Contains(modelPrefabName)) {
                Log.Warning("Patrick: asset bundle '" + assetBundleName + "' has no prefab '" + modelPrefabName + "'. Patrick will NOT be registered this session.");
                return;
            }

            base.Initialize();
        }

        /// <summary>
        /// Order matters here. Unlockables come first because characterUnlockableDef reads them.
        /// Buffs must exist before AddHooks, because the stat hook compares against PatrickBuffs
        /// fields. Skins need prefabCharacterModel and displayPrefab, which the earlier base setup
        /// provides.
        /// </summary>
        public override void InitializeCharacter()
        {
            // Runs ahead of base.InitializeCharacter so that any read of characterUnlockableDef
            // during the base setup sees what Init assigned.
            PatrickUnlockables.Init();

            base.InitializeCharacter();

            PatrickStates.Init();
            PatrickTokens.Init();

            // Both calls receive the same bundle. Buff definitions are created here, well before
            // the stat hook that checks them is subscribed.
            PatrickAssets.Init(assetBundle);
            PatrickBuffs.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();

            // The stat hook is subscribed only on a successful registration path, so no stat
            // changes apply in a session where the survivor was skipped.
            AddHooks();

            isRegistered = true;
            Log.Info("Patrick: registered survivor " + bodyName);
        }

        // if the bundle has no "PatrickDisplay" prefab, fall back to a hurtbox-stripped clone
        // of the gameplay model, then give the display its own Animator controller.
        protected override void InitializeDisplayPrefab()
        {
            // The base call fills displayPrefab when the bundle provides the display prefab. The
            // fallback below runs only when it stays unset.
            base.InitializeDisplayPrefab();

            if (!displayPrefab) {
                Log.Warning("Patrick: '" + displayPrefabName + "' missing from bundle; using a clone of " + modelPrefabName + " as the display prefab");
                // The false argument clones the model without registering it for networking, since
                // a menu display is never spawned over the network.
                displayPrefab = PrefabAPI.InstantiateClone(characterModelObject, displayPrefabName, false);

                // GetComponentsInChildren with true also reaches inactive children, so no HurtBox
                // survives on a hidden part of the cloned model. HurtBoxGroups are removed after
                // their boxes.
                foreach (var hurtbox in displayPrefab.GetComponentsInChildren<HurtBox>(true)) {
                    UnityEngine.Object.DestroyImmediate(hurtbox);
                }
                foreach (var hurtboxGroup in displayPrefab.GetComponentsInChildren<HurtBoxGroup>(true)) {
                    UnityEngine.Object.DestroyImmediate(hurtboxGroup);
                }
            }

            // This runs for both a bundled display prefab and a cloned one. Without both an
            // Animator and the animPatrickDisplay controller, the display keeps its existing
            // controller and gets no PatrickDisplayIdle.
            var animator = displayPrefab.GetComponent<Animator>();
            var displayController = assetBundle.LoadAsset<RuntimeAnimatorController>("animPatrickDisplay");
            if (animator && displayController) {
                animator.runtimeAnimatorController = displayController;

                // The presence check avoids stacking a second PatrickDisplayIdle on a prefab that
                // already carries one.
                if (!displayPrefab.GetComponent<PatrickDisplayIdle>()) {
                    displayPrefab.AddComponent<PatrickDisplayIdle>();
                }
            }
        }

        /// <summary>
        /// The work is deferred to RoR2Application.onLoad and run as coroutines on the plugin
        /// instance. Each call to this method adds one more handler.
        /// </summary>
        public override void InitializeItemDisplays()
        {
            base.InitializeItemDisplays();

            // build the item display attachments once the game has finished loading
            RoR2Application.onLoad += () => {
                // The gameplay model always gets attachments built. The display model gets them
                // only if its root carries a CharacterModel.
                PatrickPlugin.instance.StartCoroutine(PatrickAttachmentDisplays.Build(prefabCharacterModel));

                // the display prefab model's CharacterModel also draws an attachment
                var displayModel = displayPrefab ? displayPrefab.GetComponent<CharacterModel>() : null;
                if (displayModel != null) {
                    PatrickPlugin.instance.StartCoroutine(PatrickAttachmentDisplays.Build(displayModel));
                }
            };
        }

        /// <summary>
        /// Runs after the skills and the master are set up, and it edits the shared prefab, so
        /// every spawned body inherits these changes.
        /// </summary>
        private void AdditionalBodySetup()
        {
            AddHitboxes();

            // The bit is OR-ed into the existing flags, so any flags set by the base setup are
            // kept.
            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes;

            var animator = characterModelObject.GetComponent<Animator>();
            if (animator) {
                // AlwaysAnimate keeps the Animator updating even while the model is off-screen or
                // culled, instead of Unity pausing it.
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        /// <summary>
        /// The scale change happens before the hitbox groups are built. For example, the macho
        /// cartwheel hitbox becomes 5 by 3.4 by 5 in local units, whatever size it had in the
        /// bundle.
        /// </summary>
        public void AddHitboxes()
        {
            var childLocator = characterModelObject.GetComponent<ChildLocator>();

            // move the macho cartwheel hitbox outwards, to the sides of Patrick
            var machoCartwheelHitbox = childLocator ? childLocator.FindChild("MachoCartwheelHitbox") : null;
            if (machoCartwheelHitbox) {
                machoCartwheelHitbox.localScale = new Vector3(5f, 3.4f, 5f);
            }

            // missing ChildLocator entries are warned about instead of failing
            AddHitboxGroupIfPresent("BellyGroup", "BellyHitbox", true);
            // Macho groups are optional, so a bundle without them logs only info. The two base
            // groups are required and log a warning.
            AddHitboxGroupIfPresent("MachoBellyGroup", "MachoBellyHitbox", false);
            AddHitboxGroupIfPresent("CartwheelGroup", "CartwheelHitbox", true);
            AddHitboxGroupIfPresent("MachoCartwheelGroup", "MachoCartwheelHitbox", false);

            // shield starts off
            var cartwheelShield = childLocator ? childLocator.FindChildGameObject("CartwheelShield") : null;
            if (cartwheelShield) {
                cartwheelShield.SetActive(false);
            }
        }

        /// <summary>
        /// The ChildLocator is looked up again on every call. A group is created only when the
        /// named child resolves. Otherwise the required flag decides between a warning and an info
        /// log.
        /// </summary>
        private void AddHitboxGroupIfPresent(string groupName, string childName, bool required)
        {
            var childLocator = characterModelObject.GetComponent<ChildLocator>();

            if (childLocator && childLocator.FindChild(childName)) {
                Prefabs.SetupHitBoxGroup(characterModelObject, groupName, childName);
            } else if (required) {
                Log.Warning("Patrick: ChildLocator entry '" + childName + "' missing on " + modelPrefabName + "; " + groupName + " attacks will not hit");
            } else {
                Log.Info("Patrick: optional ChildLocator entry '" + childName + "' missing; the Macho skill falls back to the normal hitbox");
            }
        }

        /// <summary>
        /// The body's existing state machines are cleared first, so only Body, Weapon and Weapon2
        /// remain. Skills below name these machines as strings, so renaming one here breaks the
        /// matching activationStateMachineName.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            // clear the entityStateMachines on the body we're using
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            // "Body"
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(PatrickMain), typeof(SpawnTeleporterState));

            // "Weapon" + "Weapon2" (fruit channel)
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            // Fruit choices run on Weapon2, so picking a fruit never occupies the Weapon machine
            // used by the primary and secondary skills.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2", null, null, true, true);

            // The death state and landing sound are changed only when the body prefab already
            // carries these components.
            var deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) {
                deathBehavior.deathState = new SerializableEntityStateType(typeof(PatrickDeath));
            }

            var sfx = bodyPrefab.GetComponent<SfxLocator>();
            if (sfx) {
                sfx.landingSound = "Play_Patrick_Land";
            }
        }

        public override void InitializeSkills()
        {
            // Existing GenericSkills are removed first, then the five families are added in order:
            // passive info, primary, secondary, utility, special, and Fruit last.
            Skills.ClearGenericSkills(bodyPrefab);

            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
            AddFruitSkills();
        }

        // fruit slot: watermelon or freezy fruit, handled by PatrickFruitSelection
        private void AddFruitSkills()
        {
            // Creates a loadout family named Fruit rather than one of the standard slots, so it
            // adds a fifth loadout row.
            var fruitGenericSkill = Skills.CreateGenericSkillWithSkillFamily(
                bodyPrefab, "Fruit", false);

            var watermelonDef = CreateFruitChoice("PatrickWatermelon", "FRUIT_WATERMELON", "texFruitWatermelonIcon");
            var freezyDef = CreateFruitChoice("PatrickFreezyFruit", "FRUIT_FREEZY", "texFruitFreezyIcon");

            Skills.AddSkillsToFamily(fruitGenericSkill.skillFamily, watermelonDef, freezyDef);

            // PatrickFruitSelection is given the Fruit GenericSkill to read the player's choice
            // from. freezySkillDef is static, so it is shared by every instance and overwritten
            // each time this method runs.
            var fruitSelection = bodyPrefab.AddComponent<PatrickFruitSelection>();
            fruitSelection.fruitSkill = fruitGenericSkill;
            PatrickFruitSelection.freezySkillDef = freezyDef;
        }

        /// <summary>
        /// Fruit defs are loadout markers. Activating one enters Idle on Weapon2 and consumes no
        /// stock, because both requiredStock and stockToConsume are 0.
        /// </summary>
        private SkillDef CreateFruitChoice(string name, string token, string icon)
        {
            return Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = name,
                skillNameToken = PATRICK_PREFIX + token + "_NAME",
                skillDescriptionToken = PATRICK_PREFIX + token + "_DESCRIPTION",
                skillIcon = Icon(icon),

                activationState = new SerializableEntityStateType(typeof(Idle)),
                activationStateMachineName = "Weapon2",

                requiredStock = 0,
                stockToConsume = 0,

                isCombatSkill = false,
                cancelSprintingOnActivation = false,
            });
        }

        /// <summary>
        /// LoadAsset returns null for a missing sprite, which is what lets the ?? fallbacks below
        /// swap in the base icon.
        /// </summary>
        private Sprite Icon(string name)
        {
            return assetBundle.LoadAsset<Sprite>(name);
        }

        private void AddPassiveSkill()
        {
            // With enabled false, the passive tokens and icon are stored but the passive is not
            // switched on.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = false,
                skillNameToken = PATRICK_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = "",
                icon = Icon("texPassiveIcon"),
            };
        }

        private void AddPrimarySkills()
        {
            // Every Add*Skills method creates its slot's family first and then adds two defs, with
            // index 0 the normal skill and index 1 the macho one.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            // variant 0: normal belly bump
            var bellyBump = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo
            (
                "PatrickBellyBump",
                PATRICK_PREFIX + "PRIMARY_BELLYBUMP_NAME",
                PATRICK_PREFIX + "PRIMARY_BELLYBUMP_DESCRIPTION",
                Icon("texPrimaryIcon"),
                new SerializableEntityStateType(typeof(BellyBump)),
                "Weapon",
                true
            ));
            // With stepCount 2 the combo alternates between two steps. A step index survives a
            // pause of up to 0.5 seconds between presses before it resets.
            bellyBump.stepCount = 2;
            bellyBump.stepGraceDuration = 0.5f;

            // variant 1: macho belly bump
            var machoBellyBump = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo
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

            // Both belly bump variants share the step settings, so only the entry state differs
            // between them.
            Skills.AddPrimarySkills(bodyPrefab, bellyBump, machoBellyBump);
        }

        /// <summary>
        /// Both variants use the same 4 second recharge, which starts only after the throw state
        /// ends. mustKeyPress means a held button does not fire them again.
        /// </summary>
        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            // GRAB AND THROW
            var pickUpDef = Skills.CreateSkillDef<PatrickFruitThrowSkillDef>(new SkillDefInfo
            {
                skillName = "PatrickPickUpThrow",
                skillNameToken = PATRICK_PREFIX + "SECONDARY_PICKUP_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SECONDARY_PICKUP_DESCRIPTION",
                keywordTokens = new string[] { PATRICK_PREFIX + "KEYWORD_GRAB" },
                skillIcon = Icon("texSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(PickUpTarget)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 4f,
                baseMaxStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // MACHO GRAB AND THROW
            var machoPickUpDef = Skills.CreateSkillDef<PatrickFruitThrowSkillDef>(new SkillDefInfo
            {
                skillName = "PatrickHammerThrow",
                skillNameToken = PATRICK_PREFIX + "SECONDARY_HAMMER_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SECONDARY_HAMMER_DESCRIPTION",
                keywordTokens = new string[] { PATRICK_PREFIX + "KEYWORD_GRAB" },
                skillIcon = Icon("texSecondaryMachoIcon") ?? Icon("texSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(HammerThrowCharge)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 4f,
                baseMaxStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // slot 0 = normal, slot 1 = macho
            Skills.AddSecondarySkills(bodyPrefab, pickUpDef, machoPickUpDef);
        }

        /// <summary>
        /// The cartwheel runs on the Body machine, not Weapon. mustKeyPress false lets a held
        /// button trigger it again as soon as the 6 second cooldown, counted from the state's end,
        /// is up. forceSprintDuringState keeps the body sprinting throughout.
        /// </summary>
        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            // CARTWHEEL
            var cartwheelDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickCartwheel",
                skillNameToken = PATRICK_PREFIX + "UTILITY_CARTWHEEL_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "UTILITY_CARTWHEEL_DESCRIPTION",
                skillIcon = Icon("texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(Cartwheel)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });

            // MACHO CARTWHEEL
            var machoCartwheelDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickMachoCartwheel",
                skillNameToken = PATRICK_PREFIX + "UTILITY_MACHOCARTWHEEL_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "UTILITY_MACHOCARTWHEEL_DESCRIPTION",
                skillIcon = Icon("texUtilityMachoIcon") ?? Icon("texUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(MachoCartwheel)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });

            // slot 0 = normal, slot 1 = macho
            Skills.AddUtilitySkills(bodyPrefab, cartwheelDef, machoCartwheelDef);
        }

        /// <summary>
        /// Belly flop lists the stunning keyword and recharges in 8 seconds. The macho headbutt has
        /// an empty keyword list and recharges in 10 seconds. Both start on the Body machine.
        /// </summary>
        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            // BELLY FLOP
            var bellyFlopDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickBellyFlop",
                skillNameToken = PATRICK_PREFIX + "SPECIAL_BELLYFLOP_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SPECIAL_BELLYFLOP_DESCRIPTION",
                keywordTokens = new string[] { "KEYWORD_STUNNING" },
                skillIcon = Icon("texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(BellyFlopStart)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 8f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // MACHO HEADBUTT FLOP
            var machoBellyFlopDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "PatrickMachoHeadbuttFlop",
                skillNameToken = PATRICK_PREFIX + "SPECIAL_HEADBUTT_NAME",
                skillDescriptionToken = PATRICK_PREFIX + "SPECIAL_HEADBUTT_DESCRIPTION",
                keywordTokens = new string[0],
                skillIcon = Icon("texSpecialMachoIcon") ?? Icon("texSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(MachoHeadbuttStart)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 10f,
                baseMaxStock = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // slot 0 = normal, slot 1 = macho
            Skills.AddSpecialSkills(bodyPrefab, bellyFlopDef, machoBellyFlopDef);
        }

        #region skins

        // mesh object toggled on by each skin, by skin id
        private static readonly string[] SkinMeshes = { "PatrickMesh", "NakedMesh", "MustacheMesh", "HungoverMesh" };

        // name token and icon per skin id
        private static readonly (string nameToken, string icon)[] SkinInfo =
        {
            ("DEFAULT_SKIN", "texMainSkin"),
            ("LLAMA_PATRICK_NAKED_SKIN_NAME", "texSkinNaked"),
            ("LLAMA_PATRICK_MUSTACHE_SKIN_NAME", "texSkinMustache"),
            ("LLAMA_PATRICK_HUNGOVER_SKIN_NAME", "texSkinHungover"),
        };

        /// <summary>
        /// Skins are built for the gameplay model and, separately, for the display model. Each
        /// model resolves its own mesh children.
        /// </summary>
        public override void InitializeSkins()
        {
            AddSkins(prefabCharacterModel);

            // the display model for menus gets the same skins
            var displayModel = displayPrefab ? displayPrefab.GetComponentInChildren<CharacterModel>() : null;
            if (displayModel != null) {
                AddSkins(displayModel);
            }
        }

        /// <summary>
        /// Reuses an existing ModelSkinController or adds one. The final skins array is assigned
        /// once, after the loop.
        /// </summary>
        private void AddSkins(CharacterModel model)
        {
            var skinController = model.gameObject.GetComponent<ModelSkinController>()
                             ?? model.gameObject.AddComponent<ModelSkinController>();

            if (!model.gameObject.GetComponent<PatrickIdleVariant>()) {
                model.gameObject.AddComponent<PatrickIdleVariant>();
            }

            // Every skin reuses the model's base renderer infos. Skins differ only in which mesh
            // child is switched on.
            var defaultRenderers = model.baseRendererInfos;

            // resolve the skin meshes once per model (the display prefab differs from the
            // gameplay model). Skins whose mesh is missing are skipped.
            var skinMeshObjects = SkinMeshes.Select(n => model.transform.Find(n) ? model.transform.Find(n).gameObject : null).ToArray();

            var skinDefs = new List<SkinDef>();
            // Skin 0 is never skipped, even if PatrickMesh is missing. A skipped skin shifts later
            // ones down: with NakedMesh absent, the mustache skin ends up at index 1 and the
            // hungover skin at index 2.
            for (int skinId = 0; skinId < SkinInfo.Length; skinId++) {
                if (skinId > 0 && !skinMeshObjects[skinId]) {
                    Log.Warning("Patrick: skin mesh '" + SkinMeshes[skinId] + "' missing on " + model.name + "; skipping that skin");
                    continue;
                }

                // A missing icon falls back to texMainSkin.
                var skinDef = Skins.CreateSkinDef(SkinInfo[skinId].nameToken,
                    Icon(SkinInfo[skinId].icon) ?? Icon("texMainSkin"),
                    defaultRenderers,
                    model.gameObject);

                // activate this skins mesh object and deactivate others
                skinDef.gameObjectActivations = skinMeshObjects.Select((go, k) => (go, k)).Where(x => x.go).Select(x => new SkinDef.GameObjectActivation { gameObject = x.go, shouldActivate = x.k == skinId }).ToArray();

                // The params object copies the SkinDef's renderer infos and activations. The mesh,
                // projectile-ghost and minion replacement lists are set to empty arrays rather
                // than left unset.
                var skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skinDefParams.name = skinDef.name + "_Params";
                skinDefParams.rendererInfos = skinDef.rendererInfos;
                skinDefParams.gameObjectActivations = skinDef.gameObjectActivations.Select(a => new SkinDefParams.GameObjectActivation { gameObject = a.gameObject, shouldActivate = a.shouldActivate }).ToArray();
                skinDefParams.meshReplacements = new SkinDefParams.MeshReplacement[0];
                skinDefParams.projectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0];
                skinDefParams.minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0];

                skinDef.skinDefParams = skinDefParams;

                skinDefs.Add(skinDef);
            }

            // This overwrites any skins the controller already held.
            skinController.skins = skinDefs.ToArray();
        }
        #endregion skins

        /// <summary>
        /// The AI master is built from the finished body prefab under masterName.
        /// </summary>
        public override void InitializeCharacterMaster()
        {
            PatrickAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// Runs for every body the stat hook is raised for. Only the buff checks tie the effect to
        /// this survivor.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Adds a flat 80 armor. For example, the base 22 rises to 102 while the cartwheel buff
            // is active, before any other armor sources.
            if (sender.HasBuff(PatrickBuffs.cartwheelArmor)) {
                args.armorAdd += PatrickStaticValues.machoCartwheelArmor;
            }

            // carrying a grabbed enemy slows Patrick down
            if (sender.HasBuff(PatrickBuffs.carryingEnemy)) {
                // Adds about one third to the movement-speed reduction multiplier for as long as
                // the carrying buff is present.
                args.moveSpeedReductionMultAdd += 1f / PatrickStaticValues.carryMoveSpeedMultiplier - 1f;
            }
        }
    }
}
