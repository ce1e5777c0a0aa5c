// Stand-in for the game Risk of Rain 2 (namespaces RoR2, RoR2.Skills, EntityStates): entity state
// machines, states and skills, written plainly from what PatrickMod calls. A skill has stock and a
// cooldown, a stepped skill counts its steps, a key-press skill needs a fresh press, and a state
// machine only lets a new state interrupt one whose minimum interrupt priority it meets.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        private Type type;
        public SerializableEntityStateType(Type stateType) { type = stateType; }
        public Type stateType { get => type; set => type = value; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub. In the game it holds only on the side with network authority
        /// over the body, so code meant for the authority alone runs here in every case.
        /// </summary>
        protected bool isAuthority => true;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        protected Rigidbody rigidbody => outer.GetComponent<Rigidbody>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        protected ChildLocator GetModelChildLocator() { var t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            var animator = GetModelAnimator();
            if (!animator) return;
            animator.Play(animationStateName, animator.GetLayerIndex(layerName));
            World.Print($"anim: {gameObject.name} {layerName} -> {animationStateName}");
        }
        /// <summary>
        /// Duration and transition are ignored here, so the playback-rate parameter is left at 1.
        /// The game instead scales it so the clip fits the given duration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            var animator = GetModelAnimator();
            if (animator && !string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, 1f);
            PlayAnimation(layerName, animationStateName);
        }
        /// <summary>
        /// The crossfade duration is ignored and the state plays at once, whereas the game blends
        /// into it over that time.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) => PlayAnimation(layerName, animationStateName);

        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var t = GetModelTransform();
            return t ? t.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == groupName) : null;
        }

        protected TeamIndex GetTeam() { var team = outer.GetComponent<TeamComponent>(); return team ? team.teamIndex : TeamIndex.None; }
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat = 1f, moveSpeedStat, critStat;
        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (body)
            {
                damageStat = body.damage; attackSpeedStat = body.attackSpeed; moveSpeedStat = body.moveSpeed; critStat = body.crit;
            }
        }
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;
        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>Rolls against the body's crit chance (percent) on the stand-in's seeded random.</summary>
        protected bool RollCrit() => characterBody && UnityEngine.Random.value * 100f < critStat;
        /// <summary>Kicks the aim by a random pitch and yaw within the ranges, in degrees.</summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            var bank = inputBank;
            if (!bank) return;
            var side = Vector3.Cross(Vector3.up, bank.aimDirection);
            var pitch = side.sqrMagnitude > 1e-6f ? Quaternion.AngleAxis(-UnityEngine.Random.Range(verticalMin, verticalMax), side.normalized) : Quaternion.identity;
            bank.aimDirection = Quaternion.AngleAxis(UnityEngine.Random.Range(horizontalMin, horizontalMax), Vector3.up) * (pitch * bank.aimDirection);
        }
        /// <summary>
        /// Duration and snap are ignored. The stub only turns the body to the aim direction once,
        /// while the game keeps the body in aim mode for the duration.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (characterDirection && inputBank) characterDirection.forward = inputBank.aimDirection;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
        protected bool IsKeyDownAuthority()
        {
            var bank = inputBank; var locator = skillLocator;
            if (!bank || !locator || !activatorSkillSlot) return false;
            if (activatorSkillSlot == locator.primary) return bank.skill1.down;
            if (activatorSkillSlot == locator.secondary) return bank.skill2.down;
            if (activatorSkillSlot == locator.utility) return bank.skill3.down;
            if (activatorSkillSlot == locator.special) return bank.skill4.down;
            return false;
        }
    }

    public class Idle : EntityState { }

    /// <summary>The body's first state; hands over to the main state at once.</summary>
    public class SpawnTeleporterState : BaseState
    {
        /// <summary>
        /// The stub hands over to the main state on the first fixed step. The game's spawn state
        /// waits out its own duration first.
        /// </summary>
        public override void FixedUpdate() { base.FixedUpdate(); outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>Reads the body's inputs: move, face, jump, and the four skill buttons.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            if (!bank) return;
            if (characterMotor) characterMotor.moveDirection = bank.moveVector;
            if (characterDirection) characterDirection.moveVector = bank.moveVector;
            if (bank.jump.justPressed) ProcessJump();
            var locator = skillLocator;
            if (!locator) return;
            Handle(locator.primary, bank.skill1);
            Handle(locator.secondary, bank.skill2);
            Handle(locator.utility, bank.skill3);
            Handle(locator.special, bank.skill4);
        }

        private static void Handle(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !skill.skillDef) return;
            if (skill.skillDef.mustKeyPress ? button.justPressed : button.down) skill.ExecuteIfReady();
        }

        /// <summary>
        /// The stub only sets the vertical speed to the body's jump power and counts the jump. The
        /// game's jump also adds horizontal speed from the move input and plays jump effects.
        /// </summary>
        public virtual void ProcessJump()
        {
            var motor = characterMotor; var body = characterBody;
            if (!motor || !body || motor.jumpCount >= body.maxJumpCount) return;
            motor.Unground(0.1f);
            motor.velocity.y = body.jumpPower;
            motor.jumpCount++;
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            PlayDeathSound();
            PlayDeathAnimation();
        }
        public virtual void PlayDeathSound() { }
        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) => PlayAnimation("Body", "Death");
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class StunState : BaseState
    {
        public float stunDuration;
        public override void FixedUpdate() { base.FixedUpdate(); if (fixedAge >= stunDuration) outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Stun;
    }

    public class FrozenState : BaseState
    {
        public float freezeDuration;
        public override void FixedUpdate() { base.FixedUpdate(); if (fixedAge >= freezeDuration) outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace RoR2
{
    public static class EntityStateCatalog
    {
        public static EntityState Instantiate(SerializableEntityStateType type) =>
            type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : new Idle();
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject go, string name) =>
            go ? go.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == name) : null;

        private void Start() { if (state == null) SetState(EntityStateCatalog.Instantiate(initialStateType)); }

        public bool HasPendingState() => nextState != null;
        public void SetNextState(EntityState next) => nextState = next;
        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.Instantiate(mainStateType));

        public bool CanInterruptState(InterruptPriority priority) =>
            (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= priority;

        public bool SetInterruptState(EntityState next, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(next);
            return true;
        }

        public void SetState(EntityState next)
        {
            nextState = null;
            var old = state;
            state = next;
            next.outer = this;
            old?.OnExit();
            World.Print($"state: {name} [{customName}] {old?.GetType().Name ?? "-"} -> {next.GetType().Name}");
            next.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();

        private void OnDestroy() { state?.OnExit(); state = null; }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken, keywordToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill GetSkill(SkillSlot slot) =>
            slot == SkillSlot.Primary ? primary : slot == SkillSlot.Secondary ? secondary : slot == SkillSlot.Utility ? utility : slot == SkillSlot.Special ? special : null;
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        private SkillDef baseSkill;
        public SkillFamily skillFamily { get => _skillFamily; set => _skillFamily = value; }
        public SkillDef skillDef => baseSkill ? baseSkill : skillFamily && skillFamily.variants.Length > 0 ? skillFamily.variants[Math.Max(0, Math.Min(skillFamily.defaultVariantIndex, skillFamily.variants.Length - 1))].skillDef : null;
        public EntityStateMachine stateMachine { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        /// <summary>
        /// This is only the definition's base stock. The game also adds bonus stock granted to the
        /// body.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        /// <summary>
        /// This is only the definition's interval. The game also applies the body's cooldown scale
        /// and flat cooldown reduction to it.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : Math.Max(0f, finalRechargeInterval - rechargeStopwatch);
        internal float stepResetTimer;
        internal int step;

        private void Awake() => RecalculateValues();

        public void SetBaseSkill(SkillDef def) { baseSkill = def; step = 0; RecalculateValues(); }

        public void RecalculateValues()
        {
            var def = skillDef;
            if (!def) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch = 0f;
                stock = Math.Min(maxStock, stock + 1);
                World.Print($"skill: {name} {skillDef?.skillName} ready");
            }
        }

        private void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime); }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
    }

    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, isCombatSkill = true, cancelSprintingOnActivation = true, forceSprintDuringState, mustKeyPress;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot) =>
            IsReady(skillSlot) && skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState() && skillSlot.stateMachine.CanInterruptState(interruptPriority);

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = EntityStateCatalog.Instantiate(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
            var body = skillSlot.GetComponent<CharacterBody>();
            if (body && cancelSprintingOnActivation) body.isSprinting = false;
            World.Print($"skill: {skillSlot.name} {skillName} used");
        }

        /// <summary>Runs the cooldown, held back while this skill's state runs when it begins on the skill's end.</summary>
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            if (beginSkillCooldownOnSkillEnd && skillSlot.stateMachine && skillSlot.stateMachine.state != null
                && skillSlot.stateMachine.state.GetType() == activationState.stateType) return;
            skillSlot.RunRecharge(deltaTime);
        }

        public virtual float GetRechargeInterval(GenericSkill skillSlot) => baseRechargeInterval;
    }

    /// <summary>Counts combo steps: each use hands the next step to its state, and the count resets after the grace time outside the state.</summary>
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(skillSlot.step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            skillSlot.step = (skillSlot.step + 1) % Math.Max(1, stepCount);
            skillSlot.stepResetTimer = 0f;
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            bool inState = skillSlot.stateMachine && skillSlot.stateMachine.state != null && skillSlot.stateMachine.state.GetType() == activationState.stateType;
            if (inState) return;
            skillSlot.stepResetTimer += deltaTime;
            if (skillSlot.stepResetTimer > stepGraceDuration) skillSlot.step = 0;
        }
    }
}

namespace RoR2
{
    public static class ViewablesCatalog { public class Node { public Node(string name, bool isFolder, Node parent = null) { } } }
}
