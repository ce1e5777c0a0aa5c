using PatrickMod.Modules;
using PatrickMod.Modules.BaseStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using R2API;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyBump : BaseMeleeAttack
    {
        int deflectedCount = 0;

        // Base uses the default belly hitbox; the Macho subclass swaps in the upgraded box.
        protected virtual string preferredHitboxGroup => "BellyGroup";
        protected virtual string animationState => "spin_attack";
        protected virtual float damageCoefficientValue => PatrickConfig.bellyBumpDamage.Value;
        protected virtual bool reflectsProjectiles => false;
        protected virtual string swingSound => "Play_Patrick_SpinAttack";
        protected virtual float baseDurationValue => 0.55f;
        protected virtual float earlyExitValue => 0.6f;

        public override void OnEnter()
        {
            hitboxGroupName = FindHitBoxGroup(preferredHitboxGroup)
                ? preferredHitboxGroup
                : "BellyGroup";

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

            muzzleString = (swingIndex % 2 == 0) ? "HandR" : "HandL";

            playbackRateParam = "BellyBump.playbackRate";

            swingEffectPrefab = PatrickAssets.bellySwingEffect;
            hitEffectPrefab = PatrickAssets.bellyHitEffect;

            impactSound = PatrickAssets.bellyHitSoundEvent
                ? PatrickAssets.bellyHitSoundEvent.index
                : NetworkSoundEventIndex.Invalid;

            base.OnEnter();
        }

        // Base: upper-body spin attack.
        protected override void PlayAttackAnimation()
        {
            PlayAnimation("Gesture, Override", animationState, playbackRateParam, duration, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var network = NetworkServer.active;
            if (network && PatrickConfig.bellyBumpDeflects.Value)
            {
                if (stopwatch >= duration * attackStartPercentTime
                    && stopwatch <= duration * attackEndPercentTime
                    && attack != null
                    && attack.hitBoxGroup)
                {
                    int deflected = PatrickSkillHelpers.DeflectProjectiles(characterBody, attack.hitBoxGroup, GetAimRay().direction, reflectsProjectiles);
                    if (deflected > 0 && deflectedCount == 0 && PatrickAssets.deflectSoundEvent)
                        EffectManager.SimpleSoundEffect(PatrickAssets.deflectSoundEvent.index, transform.position, true);
                    deflectedCount += deflected;
                }
            }
        }
    }

    // The Macho form's empowered belly bump: its own spin clip, the Macho belly hitbox that
    // reflects projectiles, and a longer spin that can be cancelled earlier.
    public class MachoBellyBump : BellyBump
    {
        protected override string preferredHitboxGroup => "MachoBellyGroup";
        protected override string animationState => "spin_attack_upgrade";
        protected override float damageCoefficientValue => PatrickConfig.machoBellyBumpDamage.Value;
        protected override bool reflectsProjectiles => true;
        protected override string swingSound => "Play_Patrick_SpinAttackMacho";
        // a bit longer overall, but the hit lands early (attackStartPercentTime stays at its base)
        // so the spin can be cancelled before it finishes while keeping the damage
        protected override float baseDurationValue => 0.95f;
        protected override float earlyExitValue => 0.85f;
    }
}
