// The host example: does the part of the BepInEx loader and the game that PatrickMod needs, and no
// more. It creates the plug-in as the loader would, loads the game's content (so
// RoR2Application.onLoad fires), puts the player's Patrick on flat world ground at the origin and
// steps the stand-in world while it feeds the player's buttons, stick and aim to his input bank.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using PatrickMod;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;

namespace PatrickHost
{
    /// <summary>
    /// Holds the player's body, the bodies spawned since start and the player's pending input.
    /// Command methods change that state or the world, and Step pushes the input to the player's
    /// input bank before stepping the world.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// The index of a name here is its index in held and pulse, and Loadout casts it to
        /// SkillSlot, so the cast relies on this order matching SkillSlot's Primary through
        /// Special. Index 4 of held and pulse is jump, which has no name here, so Hold("jump")
        /// throws.
        /// </summary>
        public static readonly string[] Slots = { "primary", "secondary", "utility", "special" };
        /// <summary>
        /// Numbers typed as "1.5" parse the same whatever the machine's culture; F uses it.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Stays null when PatrickBody is not registered, so every method that uses it checks it
        /// first.
        /// </summary>
        public CharacterBody Player { get; private set; }
        /// <summary>
        /// Bodies are only ever added, never removed, so destroyed ones remain; Projectile and
        /// Status filter them out with Unity's bool test.
        /// </summary>
        public readonly List<CharacterBody> Spawned = new List<CharacterBody>();
        /// <summary>
        /// A held button stays down on every step until Release clears it.
        /// </summary>
        private readonly bool[] held = new bool[5];
        /// <summary>
        /// A pulsed button is down for one Step only, since Step clears this array after pushing
        /// it.
        /// </summary>
        private readonly bool[] pulse = new bool[5];
        /// <summary>
        /// Kept from the last Move call and written to the bank on every step.
        /// </summary>
        private Vector3 move;
        /// <summary>
        /// Null until Aim is first called; until then Step leaves the bank's aim direction as it
        /// is.
        /// </summary>
        private Vector3? aimPoint;

        /// <summary>Loads the plug-in and the game's content, then spawns the player's Patrick.</summary>
        public static Host Start(string configDir, int seed = 1)
        {
            // Seeded before the plug-in and content load, so every later draw from
            // UnityEngine.Random follows the same sequence for the same seed.
            UnityEngine.Random.InitState(seed);
            // Set before the plug-in is loaded, so the plug-in sees this directory.
            Paths.ConfigPath = configDir;
            // A box 400 by 400 and one unit thick, centred at y -0.5, so its top face is at y 0
            // and spans -200 to 200 in x and z; it is on the world layer like the boxes Block
            // makes.
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(400f, 1f, 400f);

            // The plug-in is created before the content load, so its content is part of what
            // LoadContent loads.
            BaseUnityPlugin.Load<PatrickPlugin>();
            ContentManager.LoadContent();

            var host = new Host();
            // Null when the plug-in registered no PatrickBody; Player then stays null and player
            // commands do nothing.
            var prefab = BodyCatalog.FindBodyPrefab("PatrickBody");
            if (prefab) host.Player = host.SpawnWithMaster(prefab, Vector3.zero, TeamIndex.Player, false);
            else World.Print("host: PatrickBody is not registered; no player body");
            if (host.Player) host.Player.isPlayerControlled = true;
            // One step before returning, so the new body has run once before the first command.
            host.Step();
            return host;
        }

        /// <summary>
        /// With ai, the first master prefab in the catalog whose body prefab matches is cloned,
        /// bringing its own components along; First throws when none matches, which is why Spawn
        /// checks with Any before taking this path. Without ai, a bare master is built for the
        /// player.
        /// </summary>
        private CharacterBody SpawnWithMaster(GameObject bodyPrefab, Vector3 position, TeamIndex team, bool ai)
        {
            GameObject masterObject;
            if (ai) masterObject = UnityEngine.Object.Instantiate(MasterCatalog.allMasters.First(m => m.GetComponent<CharacterMaster>().bodyPrefab == bodyPrefab));
            else { masterObject = new GameObject("PlayerMaster"); masterObject.AddComponent<CharacterMaster>().bodyPrefab = bodyPrefab; }
            var master = masterObject.GetComponent<CharacterMaster>();
            master.teamIndex = team;
            // The name is chosen before the spawn, so the check counts only bodies already in the
            // world.
            string name = UniqueName(bodyPrefab.name);
            // The body starts two units above the point.
            var body = master.SpawnBody(position + Vector3.up * 2f, Quaternion.identity);
            body.name = name;
            return body;
        }

        /// <summary>
        /// Returns the first free name among base, base2, base3 and so on, counting only objects
        /// that carry a CharacterBody. With one "LemurianBody" present the result is
        /// "LemurianBody2"; with that one also present it is "LemurianBody3". No "base1" is ever
        /// produced.
        /// </summary>
        private string UniqueName(string baseName)
        {
            string name = baseName;
            for (int i = 2; World.Objects.Any(o => o.name == name && o.GetComponent<CharacterBody>()); i++) name = baseName + i;
            return name;
        }

        /// <summary>One physics step and frame, with the player's inputs pushed first.</summary>
        public void Step()
        {
            // Without a player or an input bank no input is pushed, but the world still steps.
            if (Player && Player.inputBank)
            {
                var bank = Player.inputBank;
                // Each button gets held or pulsed on every step, so a Press is down for exactly
                // one step and a Hold stays down across steps.
                bank.skill1.PushState(held[0] || pulse[0]);
                bank.skill2.PushState(held[1] || pulse[1]);
                bank.skill3.PushState(held[2] || pulse[2]);
                bank.skill4.PushState(held[3] || pulse[3]);
                bank.jump.PushState(held[4] || pulse[4]);
                // Cleared only after all five states are pushed; on the next step a pressed but
                // not held button goes back up.
                Array.Clear(pulse, 0, pulse.Length);
                bank.moveVector = move;
                // Recomputed on every step from the bank's current aim origin, so the aim follows
                // the body as it moves. With the origin at (0,1,0) and the point at (0,1,10), the
                // direction is (0,0,10), which is not normalized here.
                if (aimPoint.HasValue) bank.aimDirection = aimPoint.Value - bank.aimOrigin;
            }
            // The world steps after the inputs are pushed, so this step already sees them.
            World.Step();
        }

        public void Wait(float seconds)
        {
            // The seconds become whole fixed steps by rounding: 1 s at 0.02 s per step gives 50
            // steps, while 0.01 s gives Round(0.5), which rounds to even, so 0 steps. A negative
            // time gives no steps.
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Step();
        }

        private static int Slot(string name)
        {
            int i = Array.IndexOf(Slots, name);
            // The ArgumentException lists the valid names; Program catches it and prints the help.
            if (i < 0) throw new ArgumentException("slot is one of " + string.Join(", ", Slots));
            return i;
        }

        /// <summary>
        /// Hold and Release only set flags, which take effect at the next Step.
        /// </summary>
        public void Hold(string slot) => held[Slot(slot)] = true;
        public void Release(string slot) => held[Slot(slot)] = false;
        /// <summary>
        /// Press and Jump step once at once, so the pulse is used on that step.
        /// </summary>
        public void Press(string slot) { pulse[Slot(slot)] = true; Step(); }
        public void Jump() { pulse[4] = true; Step(); }
        /// <summary>
        /// Clamped on the ground plane to length 1: (3,4) becomes (0.6,0,0.8), while (0.5,0) is
        /// kept as given.
        /// </summary>
        public void Move(float x, float z) => move = Vector3.ClampMagnitude(new Vector3(x, 0f, z), 1f);
        public void Aim(Vector3 point) => aimPoint = point;

        /// <summary>A stock monster, or an AI Patrick through his master, standing at the point.</summary>
        public CharacterBody Spawn(string bodyName, Vector3 position, ICollection<string> flags)
        {
            // An unknown name throws with the stock monster body names listed as suggestions.
            var prefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException("no body " + bodyName + "; try " + string.Join(", ", StockContent.MonsterBodies));
            // Any body with the "ally" flag joins the player's team; all others join the monster
            // team.
            var team = flags.Contains("ally") ? TeamIndex.Player : TeamIndex.Monster;
            CharacterBody body;
            // Bodies that have a master prefab get its AI through SpawnWithMaster; the rest are
            // placed as plain instances and have no master.
            if (MasterCatalog.allMasters.Any(m => m.GetComponent<CharacterMaster>().bodyPrefab == prefab))
                body = SpawnWithMaster(prefab, position, team, true);
            else
            {
                // Like SpawnWithMaster, the body starts two units above the point.
                var go = UnityEngine.Object.Instantiate(prefab, position + Vector3.up * 2f, Quaternion.identity);
                go.name = UniqueName(bodyName);
                body = go.GetComponent<CharacterBody>();
                body.teamComponent.teamIndex = team;
                body.characterMotor?.Settle();
            }
            // Elite and boss are overwritten from the flags, replacing the prefab's values, while
            // champion is only ever turned on, so a prefab that is already a champion stays one.
            body.isElite = flags.Contains("elite");
            body.isBoss = flags.Contains("boss");
            body.isChampion |= flags.Contains("champion");
            if (flags.Contains("freezeimmune")) body.AddBuff(DLC2Content.Buffs.FreezeImmune);
            // The body turns toward the player's core, or toward -z when there is no player. The
            // vector is not normalized here.
            if (body.characterDirection) body.characterDirection.forward = Player ? Player.corePosition - body.corePosition : Vector3.back;
            Spawned.Add(body);
            World.Print($"spawn: {body.name} ({team}) at {body.footPosition}{(flags.Count > 0 ? " " + string.Join(" ", flags) : "")}");
            return body;
        }

        /// <summary>A projectile from the point flying at Patrick, fired by the named body or else by the nearest enemy.</summary>
        public void Projectile(Vector3 from, string ownerName = null)
        {
            // A named owner is matched exactly, with the player tried before the spawned bodies.
            // With no name given, the spawned monster-team body nearest the point is taken, by
            // squared distance, which gives the same order as distance without a square root.
            var owner = ownerName != null
                ? new[] { Player }.Concat(Spawned).FirstOrDefault(b => b && b.name == ownerName)
                : Spawned.Where(b => b && b.teamComponent.teamIndex == TeamIndex.Monster).OrderBy(b => (b.corePosition - from).sqrMagnitude).FirstOrDefault();
            if (!owner || !Player) { World.Print("host: a projectile needs an enemy to fire it and Patrick to fly at"); return; }
            // The stock Lemurian fireball is aimed at the player's core from the point, and its
            // damage is the owner's damage stat.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/LemurianFireball"),
                owner = owner.gameObject, position = from, rotation = Quaternion.LookRotation(Player.corePosition - from),
                damage = owner.damage, force = 100f
            });
        }

        /// <summary>A world box (a ledge or a wall) with its base centre at the point.</summary>
        public void Block(Vector3 baseCentre, Vector3 size)
        {
            var block = new GameObject("Block") { layer = LayerIndex.world.intVal };
            // The box is raised by half its height so its base sits on the point: size (4,2,4) at
            // (10,0,0) gives a centre of (10,1,0) and a top at y 2.
            block.transform.position = baseCentre + Vector3.up * size.y * 0.5f;
            block.AddComponent<BoxCollider>().size = size;
            World.Print($"block: {size} at {baseCentre}");
        }

        public void Teleport(Vector3 point)
        {
            if (!Player) return;
            // The transform is placed half the motor's capsule height above the point, so a height
            // of 2 puts it one unit up.
            Player.transform.position = point + Vector3.up * Player.characterMotor.capsuleHeight * 0.5f;
            // Zeroed so speed from before the teleport does not carry over.
            Player.characterMotor.velocity = Vector3.zero;
        }

        /// <summary>Picks a loadout variant: a skill row's choice, or the skin.</summary>
        public void Loadout(string row, int index)
        {
            if (!Player) return;
            // The skin row returns early, so "skin" never reaches Slot.
            if (row == "skin")
            {
                var skins = Player.modelLocator.modelTransform.GetComponent<ModelSkinController>();
                // The index must lie in 0 to skins-1; the message gives that range.
                if (index < 0 || index >= skins.skins.Length) throw new ArgumentException($"skin 0..{skins.skins.Length - 1}");
                Player.skinIndex = (uint)index;
                skins.ApplySkin(index);
                return;
            }
            // "fruit" is found by the skill name "Fruit"; any other row goes through Slot, so a
            // row outside Slots throws there.
            var skill = row == "fruit"
                ? Player.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == "Fruit")
                : Player.skillLocator.GetSkill((SkillSlot)Slot(row));
            var variants = skill.skillFamily.variants;
            // The index must lie in 0 to variants-1 of that row's skill family.
            if (index < 0 || index >= variants.Length) throw new ArgumentException($"{row} 0..{variants.Length - 1}");
            skill.SetBaseSkill(variants[index].skillDef);
            World.Print($"loadout: {row} -> {variants[index].skillDef.skillName}");
        }

        /// <summary>What the character select screen does: the survivor's display prefab put in the scene.</summary>
        public void Display()
        {
            var survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.cachedName == "PatrickBody");
            if (!survivor || !survivor.displayPrefab) { World.Print("host: no display prefab"); return; }
            // The display is placed 30 units along -z, away from the player spawned at the origin.
            var display = UnityEngine.Object.Instantiate(survivor.displayPrefab, new Vector3(0f, 0f, -30f), Quaternion.identity);
            display.name = survivor.displayPrefab.name;
            // One step before the report, so the display has run a frame when its animator is
            // read.
            Step();
            var animator = display.GetComponent<Animator>();
            // Reports the display's animator controller and base-layer state, how many
            // PatrickDisplayIdle components it has, its hurt boxes and groups (inactive ones
            // included) and its skin count.
            World.Print($"display: {display.name} animator {(animator && animator.runtimeAnimatorController ? animator.runtimeAnimatorController.name : "none")}"
                + $" playing {(animator && animator.playing.TryGetValue("Base Layer", out var state) ? state : "nothing")}, PatrickDisplayIdle x{display.GetComponents<PatrickMod.Survivors.Patrick.PatrickDisplayIdle>().Length}"
                + $", hurt boxes {display.GetComponentsInChildren<HurtBox>(true).Length}, hurt box groups {display.GetComponentsInChildren<HurtBoxGroup>(true).Length}"
                + $", skins {display.GetComponentInChildren<ModelSkinController>(true)?.skins.Length ?? 0}");
        }

        /// <summary>
        /// The damage carries only an amount and a position.
        /// </summary>
        public void Hurt(float amount) { if (Player) Player.healthComponent.TakeDamage(new DamageInfo { damage = amount, position = Player.corePosition }); }
        public void Level(float level) { if (Player) { Player.level = level; World.Print($"level: {Player.name} -> {level}"); } }
        /// <summary>
        /// The damage is a thousand times the current health plus 1e6, so 150 health takes
        /// 1,150,000 damage, far more than the health.
        /// </summary>
        public void Kill() { if (Player) Player.healthComponent.TakeDamage(new DamageInfo { damage = Player.healthComponent.health * 1000f + 1e6f, position = Player.corePosition }); }

        /// <summary>
        /// Lines are produced lazily, one summary per living body, with the player first, followed
        /// by its skill and model lines; the world's listed objects come last.
        /// </summary>
        public IEnumerable<string> Status()
        {
            foreach (var body in new[] { Player }.Concat(Spawned).Where(b => b))
            {
                var hc = body.healthComponent;
                // Each state machine prints as name:state type, and a melee state adds its swing
                // index.
                var machines = string.Join(" ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}:{m.state?.GetType().Name}"
                    + (m.state is PatrickMod.Modules.BaseStates.BaseMeleeAttack melee ? $"(swing {melee.swingIndex})" : "")));
                var buffs = string.Join(",", body.activeBuffs.Select(b => b.name));
                yield return $"{body.name} [{body.teamComponent.teamIndex}] at {body.footPosition} hp {hc.health:0.##}/{hc.fullHealth:0.##} D {body.damage:0.##} armor {body.armor:0.##} speed {body.moveSpeed:0.##} level {body.level} "
                    + $"{(body.characterMotor && body.characterMotor.isGrounded ? "grounded" : "airborne")} jumps {body.characterMotor?.jumpCount} flags {body.bodyFlags} buffs [{buffs}] {machines}"
                    + (body.characterMotor && (body.characterMotor.Motor.CollidableLayers & LayerIndex.enemyBody.mask) == 0 ? " bodies-pass" : "");
                // Skills with no skill def set are skipped.
                foreach (var skill in body.GetComponents<GenericSkill>().Where(s => s.skillDef))
                    yield return $"  {skill.skillName}: {skill.skillDef.skillName} stock {skill.stock} cooldown {skill.cooldownRemaining:0.##}";
                var model = body.modelLocator ? body.modelLocator.modelTransform : null;
                if (model)
                {
                    // Transform.Find with a plain name looks only at direct children of the model,
                    // so only meshes right under it are listed.
                    var meshes = new[] { "PatrickMesh", "NakedMesh", "MustacheMesh", "HungoverMesh" }.Select(n => model.Find(n)).Where(t => t).Select(t => t.name + (t.gameObject.activeSelf ? " on" : " off"));
                    var locator = model.GetComponent<ChildLocator>();
                    var shield = locator ? locator.FindChildGameObject("CartwheelShield") : null;
                    var animator = model.GetComponent<Animator>();
                    var trails = model.GetComponentsInChildren<TrailRenderer>().Select(t => $"{t.name} {(t.emitting ? "emitting" : "idle")}").ToArray();
                    if (trails.Length > 0) yield return "  trails: " + string.Join(", ", trails);
                    // The model line appears only when a listed mesh or the shield exists; the
                    // dome angles are added only while the shield is active.
                    if (meshes.Any() || shield)
                        yield return $"  model: {string.Join(", ", meshes)}{(shield ? ", CartwheelShield " + (shield.activeSelf ? "on" : "off") : "")}{(animator ? $", idleVariant {animator.GetFloat("idleVariant")}" : "")}"
                            + (shield && shield.activeSelf ? $", Dome {shield.transform.Find("Dome")?.localEulerAngles.z:0}, DomeInner {shield.transform.Find("DomeInner")?.localEulerAngles.z:0}" : "");
                }
            }
            foreach (var o in World.Objects.Where(o => o.activeInHierarchy && o.name.EndsWith("(Clone)") || o.GetComponent<ProjectileController>()))
                yield return $"object {o.name} at {o.transform.position}{(o.transform.parent ? " on " + o.transform.parent.name : "")}";
        }

        /// <summary>What the plug-in registered with the game.</summary>
        public static IEnumerable<string> Content()
        {
            var pack = ContentManager.allLoadedContentPacks.FirstOrDefault(p => p.identifier == PatrickPlugin.MODUID);
            // With no pack under the plug-in's identifier, the only line is the one saying so.
            if (pack == null) { yield return "content: no pack from " + PatrickPlugin.MODUID; yield break; }
            foreach (var survivor in pack.survivorDefs)
                yield return $"survivor {survivor.cachedName}: \"{Language.GetString(survivor.displayNameToken)}\", \"{Language.GetString(survivor.bodyPrefab.GetComponent<CharacterBody>().subtitleNameToken)}\", display {(survivor.displayPrefab ? survivor.displayPrefab.name : "none")}, sort {survivor.desiredSortPosition}";
            foreach (var bodyPrefab in pack.bodyPrefabs)
            {
                var body = bodyPrefab.GetComponent<CharacterBody>();
                var model = bodyPrefab.GetComponent<ModelLocator>().modelTransform;
                var shield = model.GetComponent<ChildLocator>()?.FindChildGameObject("CartwheelShield");
                yield return $"body {bodyPrefab.name}: flags {body.bodyFlags}; state machines {string.Join(", ", bodyPrefab.GetComponents<EntityStateMachine>().Select(m => m.customName))}; "
                    + $"death state {bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState.stateType.Name}; landing sound {bodyPrefab.GetComponent<SfxLocator>().landingSound}; "
                    + $"hitbox groups {string.Join(", ", model.GetComponents<HitBoxGroup>().Select(g => g.groupName))}; CartwheelShield {(shield ? (shield.activeSelf ? "on" : "off") : "missing")}; "
                    + $"armor {body.baseArmor}, max health {body.baseMaxHealth}, regen {body.baseRegen}, move speed {body.baseMoveSpeed}, jumps {body.baseJumpCount}, damage {body.baseDamage}";
                foreach (var skill in bodyPrefab.GetComponents<GenericSkill>())
                    yield return $"loadout {skill.skillName}: {string.Join(", ", skill.skillFamily.variants.Select(v => v.skillDef.skillName))}";
                // Both the body's model and the survivor's display prefab are reported, and
                // whichever is missing is skipped.
                foreach (var skinModel in new[] { model.gameObject, SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab == bodyPrefab)?.displayPrefab }.Where(m => m))
                {
                    var controller = skinModel.GetComponentInChildren<ModelSkinController>(true);
                    if (controller) yield return $"skins on {skinModel.name}: {string.Join(", ", controller.skins.Select(s => Language.GetString(s.nameToken)))}";
                    var characterModel = skinModel.GetComponentInChildren<CharacterModel>(true);
                    // With no character model or rule set, the empty array makes the group count
                    // print as 0.
                    var rules = characterModel && characterModel.itemDisplayRuleSet ? characterModel.itemDisplayRuleSet.keyAssetRuleGroups : new ItemDisplayRuleSet.KeyAssetRuleGroup[0];
                    // With no child locator, the anchor list is empty.
                    var anchors = skinModel.GetComponentInChildren<ChildLocator>(true)?.transformPairs.Select(p => p.name) ?? new string[0];
                    yield return $"child locator on {skinModel.name}: {string.Join(", ", anchors)}";
                    // The item display rules come in one line, with a newline inside it for each
                    // rule.
                    yield return $"item displays on {skinModel.name}: {rules.Length} groups" + string.Concat(rules.SelectMany(g => g.displayRuleGroup.rules.Select(r =>
                        $"\n  {g.keyAsset.name} -> {r.childName} pos {r.localPos} angles {r.localAngles} scale {r.localScale}")));
                }
            }
            yield return $"buffs: {string.Join(", ", pack.buffDefs.Select(b => b.name))}";
            yield return $"entity states ({pack.entityStateTypes.Count}): {string.Join(", ", pack.entityStateTypes.Select(t => t.Name))}";
            foreach (var master in pack.masterPrefabs)
            {
                var ai = master.GetComponent<BaseAI>();
                yield return $"master {master.name}: body {master.GetComponent<CharacterMaster>().bodyPrefab.name}, aim damp {ai.aimVectorDampTime}, max aim speed {ai.aimVectorMaxSpeed}";
                foreach (var d in master.GetComponents<AISkillDriver>())
                    yield return $"  driver {d.customName}: {d.skillSlot} {d.minDistance}-{d.maxDistance} m, ready {d.requireSkillReady}, line of sight {d.selectionRequiresTargetLoS}, {d.movementType}, {d.buttonPressType}";
            }
            yield return $"projectiles: {string.Join(", ", pack.projectilePrefabs.Select(p => p.name))}";
            yield return $"networked objects: {string.Join(", ", pack.networkedObjectPrefabs.Select(p => p.name))}";
            yield return $"effects: {string.Join(", ", pack.effectDefs.Select(e => e.prefabName))}";
            yield return $"sound events: {string.Join(", ", pack.networkSoundEventDefs.Select(e => e.eventName))}";
        }

        /// <summary>
        /// Throws FormatException on text that is not a number, which Program catches.
        /// </summary>
        public static float F(string s) => float.Parse(s, Inv);
    }
}
