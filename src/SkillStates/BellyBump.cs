/*
 * Runs one belly-bump melee swing on top of the shared melee base state. It fills in every attack
 * setting before calling the base OnEnter, so the base reads them. Hand particle effects are
 * attached on entry, switched on only inside the hit window each physics step, and finished on
 * exit. While that same window is open, the server also sweeps the attack's hitbox group for
 * projectiles and plays one deflect sound on the first success. Virtual properties let the
 * upgraded variant swap the hitbox group, animation, damage, timing and deflection flag.
 */
using PatrickMod.Survivors.Patrick.Components;
using PatrickMod.Modules.BaseStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyBump : BaseMeleeAttack
    {
        /// <summary>
        /// Running total of projectiles turned during this swing; it only serves to spot the first
        /// deflection, so the sound plays once.
        /// </summary>
        private int deflectedCount;
        private PatrickHandAttackVfx leftVfx;
        private PatrickHandAttackVfx rightVfx;

        protected virtual string preferredHitboxGroup => "BellyGroup";
        protected virtual string animationState => "spin_attack";
        protected virtual float damageCoefficientValue => PatrickConfig.bellyBumpDamage.Value;

        protected virtual bool reflectsProjectiles => false;
        protected virtual string swingSound => "Play_Patrick_SpinAttack";
        protected virtual float baseDurationValue => 0.55f;
        protected virtual float earlyExitValue => 0.6f;

        public override void OnEnter()
        {
            // Falls back to the plain belly group when the model lacks the preferred group, so a
            // variant still gets a hitbox group name that exists.
            hitboxGroupName = FindHitBoxGroup(preferredHitboxGroup) != null ? preferredHitboxGroup : "BellyGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = damageCoefficientValue;
            procCoefficient = 1f;
            pushForce = 600f;
            bonusForce = Vector3.zero;
            baseDuration = baseDurationValue;

            attackStartPercentTime = 0.15f;
            attackEndPercentTime = 0.45f;
            earlyExitPercentTime = earlyExitValue;
            hitStopDuration = 0.06f;
            attackRecoil = 0.5f;
            hitHopVelocity = 6f;

            swingSoundString = swingSound;
            hitSoundString = "";
            // Alternates the hand per combo step: an even swingIndex uses HandR and an odd one
            // uses HandL.
            muzzleString = swingIndex % 2 == 0 ? "HandR" : "HandL";
            playbackRateParam = "BellyBump.playbackRate";
            swingEffectPrefab = PatrickAssets.bellySwingEffect;
            hitEffectPrefab = PatrickAssets.bellyHitEffect;
            impactSound = PatrickAssets.bellyHitSoundEvent ? PatrickAssets.bellyHitSoundEvent.index : NetworkSoundEventIndex.Invalid;

            base.OnEnter();

            ChildLocator locator = GetModelChildLocator();
            if (locator)
            {
                leftVfx = PatrickHandAttackVfx.Attach(locator.FindChild("HandL"));
                rightVfx = PatrickHandAttackVfx.Attach(locator.FindChild("HandR"));
            }
        }

        public override void OnExit()
        {
            if (leftVfx)
            {
                leftVfx.Finish();
            }
            if (rightVfx)
            {
                rightVfx.Finish();
            }

            base.OnExit();
        }

        protected override void PlayAttackAnimation()
        {
            PlayAnimation("Gesture, Override", animationState, playbackRateParam, duration, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The hit window is a fraction of duration: with a duration of 0.55 it runs from
            // 0.0825 to 0.2475 seconds.
            bool active = stopwatch >= duration * attackStartPercentTime && stopwatch <= duration * attackEndPercentTime;
            if (leftVfx)
            {
                leftVfx.SetEmitting(active);
            }
            if (rightVfx)
            {
                rightVfx.SetEmitting(active);
            }

            // Deflection runs only on the server, only when the config allows it, only inside the
            // same hit window, and only once the attack object exists with a hitbox group.
            if (NetworkServer.active && PatrickConfig.bellyBumpDeflects.Value &&
                stopwatch >= duration * attackStartPercentTime && stopwatch <= duration * attackEndPercentTime &&
                attack != null && attack.hitBoxGroup)
            {
                int deflected = PatrickSkillHelpers.DeflectProjectiles(characterBody, attack.hitBoxGroup, GetAimRay().direction, reflectsProjectiles);
                // deflectedCount is still zero only on the first step that turns anything, so
                // later deflections in the same swing stay silent.
                if (deflected > 0 && deflectedCount == 0 && PatrickAssets.deflectSoundEvent)
                {
                    EffectManager.SimpleSoundEffect(PatrickAssets.deflectSoundEvent.index, transform.position, true);
                }
                deflectedCount += deflected;
            }
        }
    }
}
