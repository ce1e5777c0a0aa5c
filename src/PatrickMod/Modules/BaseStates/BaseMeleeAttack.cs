/*
 * A melee swing on an overlap attack over a hitbox group. OnEnter sets the duration from the base
 * duration and attack speed, plays the attack animation and builds the attack from the fields the
 * subclass filled in. Between the start and end fractions of the duration the attack fires each
 * physics step, hitting each target once; the first firing plays the swing sound and effect, and a
 * hit plays the hit sound, kicks the aim, hops the body in the air and pauses the swing. After the
 * early-exit fraction any skill may interrupt it, and at the full duration it returns to main.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;

namespace PatrickMod.Modules.BaseStates
{
    /// <summary>
    /// The skill def sets swingIndex through SetStep, so successive uses can pick different swings.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Selects the animation "Slash" + (1 + swingIndex), so 0 plays Slash1.
        /// </summary>
        public int swingIndex;

        /// <summary>
        /// These fields are read in OnEnter, so a subclass must set them before calling
        /// base.OnEnter.
        /// </summary>
        protected string hitboxGroupName = "SwordGroup";

        protected DamageTypeCombo damageType = DamageType.Generic;
        protected float damageCoefficient = 3.5f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;

        /// <summary>
        /// Each is a fraction of duration; with duration 1 s the attack window runs from 0.2 s to
        /// 0.4 s and early exit starts at 0.4 s.
        /// </summary>
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.4f;

        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        /// <summary>
        /// It does not advance during a hit pause, so each pause makes the swing longer in real
        /// time.
        /// </summary>
        public float stopwatch;
        protected OverlapAttack attack;

        /// <summary>
        /// Ensures the swing sound and effect play only on the first firing of the attack.
        /// </summary>
        private bool hasFired;
        private float hitPauseTimer;
        private bool inHitPause;
        private Vector3 storedVelocity;

        public override void OnEnter()
        {
            base.OnEnter();
            // With a base of 1 s and an attack speed of 1.25, duration is 0.8 s and the attack
            // window runs from 0.16 s to 0.32 s.
            duration = baseDuration / attackSpeedStat;
            StartAimMode(0.5f + duration, false);

            // Runs after duration is set, because it passes duration as the playback length.
            PlayAttackAnimation();

            // Built once per swing, so the crit roll and damage hold for every firing of the
            // swing.
            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound,
            };
        }

        protected virtual void PlayAttackAnimation()
        {
            PlayAnimation("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The timer counts down on every step, paused or not; a hit sets it fresh.
            hitPauseTimer -= Time.fixedDeltaTime;
            if (inHitPause && hitPauseTimer <= 0f)
                ExitHitPause();

            // While paused, the stopwatch stands still and the motor's velocity is zeroed on each
            // step.
            if (!inHitPause)
                stopwatch += Time.fixedDeltaTime;
            else if (characterMotor)
                characterMotor.velocity = Vector3.zero;

            // The bounds are inclusive and it fires on every step inside them, including steps
            // spent paused in the window.
            if (stopwatch >= duration * attackStartPercentTime && stopwatch <= duration * attackEndPercentTime)
                FireAttack();

            // Only the authority moves the machine back to its main state.
            if (stopwatch >= duration && isAuthority)
                outer.SetNextStateToMain();
        }

        private void FireAttack()
        {
            if (!hasFired)
            {
                hasFired = true;
                Util.PlaySound(swingSoundString, gameObject);
                if (swingEffectPrefab)
                {
                    // The effect appears at the muzzle child when the model has one, otherwise at
                    // the body's position.
                    Transform muzzle = GetModelChildLocator() ? GetModelChildLocator().FindChild(muzzleString) : null;
                    EffectManager.SpawnEffect(swingEffectPrefab, new EffectData { origin = muzzle ? muzzle.position : transform.position }, false);
                }
            }

            // Fire returns true when this firing hit something, and the hit handling follows.
            if (attack.Fire())
                OnHitEnemyAuthority();
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);
            AddRecoil(-0.1f * attackRecoil, 0.1f * attackRecoil, -0.1f * attackRecoil, 0.1f * attackRecoil);

            // A new pause starts only when none is running, so hits during a pause neither extend
            // nor stack it.
            if (!inHitPause && hitStopDuration > 0f)
            {
                // In the air, the upward speed is raised to at least the hop: falling at -10
                // becomes 4, while rising at 6 stays 6.
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                    characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, hitHopVelocity);
                // Stored after the hop, so leaving the pause restores the hop velocity.
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                // An attack speed of 1.5 gives 0.012 / 1.5 = 0.008 s, less than a 0.02 s step, so
                // the pause ends on the next step.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void ExitHitPause()
        {
            hitPauseTimer = 0f;
            if (characterMotor)
                characterMotor.velocity = storedVelocity;
            storedVelocity = Vector3.zero;
            inHitPause = false;
        }

        public override void OnExit()
        {
            // A state left during a pause still gets its stored velocity back.
            if (inHitPause)
                ExitHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // This is the least priority a new state needs to cut in: before the early-exit
            // fraction only skill priority or higher, after it any.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public void SetStep(int i)
        {
            swingIndex = i;
        }
    }
}
