// Stand-in for the game Risk of Rain 2 (namespace RoR2): character bodies and their parts, written
// plainly from what PatrickMod calls. Stats are recalculated from base and level values, buffs and
// R2API's stat hook; health takes armour-reduced damage and heals; the motor moves by velocity and
// root motion, stands on world colliders and counts jumps.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public struct TeamMask
    {
        public byte mask;
        public bool HasTeam(TeamIndex t) => t >= 0 && (mask & (1 << (int)t)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            var m = new TeamMask();
            for (var t = TeamIndex.Neutral; t < TeamIndex.Count; t++)
                if (t != team && t != TeamIndex.Neutral) m.mask |= (byte)(1 << (int)t);
            return m;
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        private LayerIndex(int layer) { intVal = layer; }
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(13);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex projectileWorldOnly = new LayerIndex(15);
        public static readonly LayerIndex playerBody = new LayerIndex(16);
        public static readonly LayerIndex enemyBody = new LayerIndex(17);
        public static readonly LayerIndex pickups = new LayerIndex(18);
        public static readonly LayerIndex debris = new LayerIndex(19);
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent>[] members = Enumerable.Range(0, (int)TeamIndex.Count).Select(_ => new List<TeamComponent>()).ToArray();
        [SerializeField] private TeamIndex team = TeamIndex.None;
        private bool listed;
        public TeamIndex teamIndex
        {
            get => team;
            set { Unlist(); team = value; if (isActiveAndEnabled) List(); }
        }
        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex t) =>
            t < 0 || t >= TeamIndex.Count ? new List<TeamComponent>().AsReadOnly() : members[(int)t].ToList().AsReadOnly();
        private void List() { if (!listed && team >= 0) { members[(int)team].Add(this); listed = true; } }
        private void Unlist() { if (listed) { members[(int)team].Remove(this); listed = false; } }
        private void OnEnable() => List();
        private void OnDisable() => Unlist();
    }

    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye = true;
        public Collider collider => GetComponent<Collider>();
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
        public GameObject FindChildGameObject(string childName) { var t = FindChild(childName); return t ? t.gameObject : null; }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class CharacterDirection : MonoBehaviour
    {
        /// <summary>The model base the body turns to face its direction.</summary>
        public Transform targetTransform;
        public Vector3 moveVector;
        private Vector3 facing = Vector3.forward;
        public Vector3 forward
        {
            get => facing;
            set { value.y = 0f; if (value.sqrMagnitude > 1e-6f) { facing = value.normalized; Face(); } }
        }
        /// <summary>
        /// The model turns to the new facing at once. In the game CharacterDirection turns toward
        /// it at its turn speed.
        /// </summary>
        private void Face() { if (targetTransform) targetTransform.rotation = Quaternion.LookRotation(facing); }
        private void FixedUpdate()
        {
            var m = moveVector; m.y = 0f;
            if (m.sqrMagnitude > 1e-4f) forward = m;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Vector3 moveVector;
        private Vector3 aim = Vector3.forward;
        public Vector3 aimDirection { get => aim; set => aim = value.sqrMagnitude > 1e-8f ? value.normalized : aim; }
        /// <summary>
        /// Aim starts half a metre above the body's position. The game takes the body's aim origin
        /// instead.
        /// </summary>
        public Vector3 aimOrigin => transform.position + Vector3.up * 0.5f;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterMotor : MonoBehaviour
    {
        public KinematicCharacterMotor Motor;
        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public int jumpCount;
        public float airControl = 0.25f;
        public float acceleration = 80f;
        public bool isGrounded { get; private set; }
        public float capsuleHeight => Motor && Motor.Capsule ? Motor.Capsule.height : 2f;
        public float capsuleRadius => Motor && Motor.Capsule ? Motor.Capsule.radius : 0.5f;
        private CharacterBody body;

        private void Awake() { body = GetComponent<CharacterBody>(); if (!Motor) Motor = GetComponent<KinematicCharacterMotor>(); }

        /// <summary>Places the body on the world ground below it, if any.</summary>
        public void Settle()
        {
            if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out var hit, 1000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point + Vector3.up * capsuleHeight * 0.5f;
                isGrounded = true;
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            float speed = body ? body.moveSpeed : 7f;
            Vector3 target = moveDirection * speed;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            if (isGrounded || moveDirection.sqrMagnitude > 1e-4f)
                flat = Vector3.MoveTowards(flat, new Vector3(target.x, 0f, target.z), acceleration * (isGrounded ? 1f : airControl) * dt);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded || velocity.y > 0f) velocity += Physics.gravity * dt;

            Vector3 start = transform.position;
            Vector3 move = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            float half = capsuleHeight * 0.5f;

            // Walls: the horizontal part stops where the world would be touched.
            Vector3 horizontal = new Vector3(move.x, 0f, move.z);
            if (horizontal.sqrMagnitude > 1e-10f && Physics.SphereCast(start + Vector3.up * 0.25f, capsuleRadius * 0.9f, horizontal, out var wall, horizontal.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && wall.normal.y < 0.5f)
                horizontal = horizontal.normalized * Math.Max(0f, wall.distance - 0.01f);
            Vector3 next = start + horizontal + Vector3.up * move.y;
            next = PushOutOfBodies(next);

            bool wasGrounded = isGrounded;
            float fallSpeed = -velocity.y;
            isGrounded = false;
            if (velocity.y <= 0f && Time.time >= ungroundUntil
                && Physics.Raycast(new Vector3(next.x, Math.Max(next.y, start.y), next.z), Vector3.down, out var ground, Math.Max(0f, start.y - next.y) + half + (wasGrounded ? 0.3f : 0.02f), LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && ground.normal.y > 0.5f)
            {
                next.y = ground.point.y + half;
                velocity.y = 0f;
                isGrounded = true;
                if (!wasGrounded) Landed(fallSpeed);
            }
            transform.position = next;
        }

        /// <summary>Landing faster than 38 m/s hurts, 3 health a m/s over, unless the body ignores fall damage.</summary>
        private void Landed(float fallSpeed)
        {
            jumpCount = 0;
            if (fallSpeed > 38f && body && body.healthComponent && (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
                body.healthComponent.TakeDamage(new DamageInfo { damage = (fallSpeed - 38f) * 3f, position = transform.position });
            var sfx = GetComponent<SfxLocator>();
            if (sfx && !string.IsNullOrEmpty(sfx.landingSound)) Util.PlaySound(sfx.landingSound, gameObject);
        }

        private float ungroundUntil;
        internal void Unground(float seconds) { isGrounded = false; ungroundUntil = Time.time + seconds; }

        /// <summary>Keeps this body out of the other bodies its motor collides with.</summary>
        private Vector3 PushOutOfBodies(Vector3 next)
        {
            if (!Motor) return next;
            foreach (var other in World.Objects.Select(o => o.GetComponent<CharacterMotor>()).Where(m => m && m != this && m.isActiveAndEnabled))
            {
                var cap = other.Motor ? other.Motor.Capsule : null;
                if (!cap || ((1 << cap.gameObject.layer) & Motor.CollidableLayers) == 0) continue;
                if (other.Motor && ((1 << gameObject.layer) & other.Motor.CollidableLayers) == 0) continue;
                Vector3 d = next - other.transform.position;
                if (Math.Abs(d.y) > (capsuleHeight + other.capsuleHeight) * 0.5f) continue;
                d.y = 0f;
                float min = capsuleRadius + other.capsuleRadius;
                if (d.sqrMagnitude >= min * min) continue;
                var away = d.sqrMagnitude > 1e-8f ? d.normalized : -transform.forward;
                var pushed = other.transform.position + away * min;
                next = new Vector3(pushed.x, next.y, pushed.z);
            }
            return next;
        }
    }

    public class SfxLocator : MonoBehaviour { public string landingSound; }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true, canBeFrozen = true, canBeHitStunned = true;

        public void SetStun(float duration)
        {
            if (!canBeStunned || !targetStateMachine) return;
            World.Print($"stun: {name} for {duration:0.##} s");
            targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun);
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }

        public void SetFrozen(float duration)
        {
            if (!canBeFrozen || !targetStateMachine) return;
            World.Print($"freeze: {name} for {duration:0.##} s");
            targetStateMachine.SetInterruptState(new FrozenState { freezeDuration = duration }, InterruptPriority.Frozen);
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        internal void OnDeath()
        {
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
            if (deathStateMachine) deathStateMachine.SetState(EntityStateCatalog.Instantiate(deathState));
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 100f;

        private void Awake() { body = GetComponent<CharacterBody>(); }
        private void Start() { if (health <= 0f) health = fullHealth; }

        /// <summary>Armour reduces damage by armour / (100 + armour); a crit doubles it.</summary>
        public void TakeDamage(DamageInfo info)
        {
            if (!alive) return;
            float amount = info.damage * (info.crit ? 2f : 1f);
            float armor = body ? body.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            // Damage comes off health alone. This stub has no shield or barrier, which the game
            // empties first.
            health = Math.Max(0f, health - amount);
            World.Print($"damage: {name} -{amount:0.##}{(info.crit ? " (crit)" : "")} -> {health:0.##}/{fullHealth:0.##}");
            var attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            GlobalEventManager.ServerDamageDealt(new DamageReport
            {
                damageInfo = info, damageDealt = amount, victim = this, victimBody = body, attackerBody = attackerBody,
                victimTeamIndex = body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None
            });
            if (info.force.sqrMagnitude > 0f && body && body.characterMotor) body.characterMotor.velocity += info.force / 100f;
            if (!alive)
            {
                World.Print($"death: {name}");
                var death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Math.Min(fullHealth, health + amount);
            if (nonRegen && health > before) World.Print($"heal: {name} +{health - before:0.##} -> {health:0.##}/{fullHealth:0.##}");
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        private void FixedUpdate() { if (alive && body && body.regen > 0f) Heal(body.regen * Time.fixedDeltaTime, default, false); }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4, SprintAnyDirection = 8 }

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject preferredPodPrefab, defaultCrosshairPrefab;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, baseRegen = 1f, baseArmor, baseMoveSpeed = 7f, baseJumpPower = 15f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f;
        public int baseJumpCount = 1;
        public float levelMaxHealth = 30f, levelRegen = 0.2f, levelArmor, levelDamage = 2.4f;
        public bool isChampion, isBoss, isElite, isPlayerControlled;
        public uint skinIndex;
        public CharacterMaster master;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float moveSpeed { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        private float currentLevel = 1f;
        public float level { get => currentLevel; set { currentLevel = value; RecalculateStats(); } }
        public bool isSprinting { get; set; }

        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        public TeamComponent teamComponent { get; private set; }
        public HealthComponent healthComponent { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public Rigidbody rigidbody { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public ModelLocator modelLocator { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public HurtBox mainHurtBox => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponentInChildren<HurtBoxGroup>()?.mainHurtBox : null;

        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Vector3.down * (characterMotor ? characterMotor.capsuleHeight * 0.5f : 0f);
        public float radius => characterMotor ? characterMotor.capsuleRadius : 1f;

        private void Awake()
        {
            teamComponent = GetComponent<TeamComponent>();
            healthComponent = GetComponent<HealthComponent>();
            characterMotor = GetComponent<CharacterMotor>();
            rigidbody = GetComponent<Rigidbody>();
            inputBank = GetComponent<InputBankTest>();
            characterDirection = GetComponent<CharacterDirection>();
            modelLocator = GetComponent<ModelLocator>();
            skillLocator = GetComponent<SkillLocator>();
            RecalculateStats();
        }

        private void Start()
        {
            var model = modelLocator ? modelLocator.modelTransform : null;
            var cm = model ? model.GetComponent<CharacterModel>() : null;
            if (cm) cm.body = this;
        }

        public bool HasBuff(BuffDef buff) => buff && buffs.TryGetValue(buff, out var n) && n > 0;
        public int GetBuffCount(BuffDef buff) => buff && buffs.TryGetValue(buff, out var n) ? n : 0;

        public void AddBuff(BuffDef buff)
        {
            if (!buff) return;
            buffs[buff] = buff.canStack ? GetBuffCount(buff) + 1 : 1;
            World.Print($"buff: {name} + {buff.name}");
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef buff)
        {
            if (!HasBuff(buff)) return;
            buffs[buff]--;
            World.Print($"buff: {name} - {buff.name}");
            RecalculateStats();
        }

        public IEnumerable<BuffDef> activeBuffs => buffs.Where(b => b.Value > 0).Select(b => b.Key);

        /// <summary>
        /// Level adds only to max health, regen, armour and damage, and items do not count. Unlike
        /// the game, move speed ignores sprinting, and attack speed, crit, jump power and jump
        /// count stay at their base values.
        /// </summary>
        public void RecalculateStats()
        {
            float l = currentLevel - 1f;
            var args = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Raise(this, args);
            float oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            regen = baseRegen + levelRegen * l;
            armor = baseArmor + levelArmor * l + args.armorAdd;
            moveSpeed = baseMoveSpeed / (1f + args.moveSpeedReductionMultAdd);
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * l;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            if (healthComponent && oldMax > 0f && maxHealth > oldMax) healthComponent.health += maxHealth - oldMax;
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public CharacterBody body { get; private set; }

        /// <summary>Spawns this master's body at a place, on its team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var go = Instantiate(bodyPrefab, position, rotation);
            go.name = bodyPrefab.name;
            body = go.GetComponent<CharacterBody>();
            body.master = this;
            var team = go.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            var motor = go.GetComponent<CharacterMotor>();
            if (motor) motor.Settle();
            return body;
        }
    }
}
