using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class HammerThrowCharge : BaseSkillState, IPatrickCarryState
    {
        public GameObject victim;
        public bool grabResolved;
        private float maxCharge;
        private bool spinStarted;
        private uint loopSoundId;
        private float loopSoundTimer;

        public GameObject heldVictim => victim;

        public float charge => UnityEngine.Mathf.Clamp01((base.fixedAge - 0.4f - 0.3f) / UnityEngine.Mathf.Max(0.1f, maxCharge - 0.3f));

        public override void OnEnter()
        {
            base.OnEnter();
            if (grabResolved)
            {
                PatrickCollisionToggle.Acquire(this.characterMotor);
            }
            maxCharge = UnityEngine.Mathf.Max(0.1f, PatrickConfig.hammerMaxChargeTime.Value);
            if (!grabResolved)
            {
                if (base.isAuthority)
                {
                    CharacterBody target = PatrickSkillHelpers.FindGrabTarget(base.characterBody, base.GetAimRay().direction);
                    outer.SetNextState(new HammerThrowCharge
                    {
                        victim = target ? target.gameObject : null,
                        grabResolved = true,
                        activatorSkillSlot = base.activatorSkillSlot
                    });
                }

                return;
            }

            PlayAnimation("FullBody, Override", "hammer_start_m", "Hammer.playbackRate", 0.4f);
            loopSoundId = Util.PlaySound("Play_Patrick_HammerSpin", gameObject);

            if (NetworkServer.active && victim)
            {
                PatrickGrabController controller = PatrickGrabController.Grab(base.characterBody, victim.GetComponent<CharacterBody>());
                if (controller)
                {
                    controller.holdInHands = true;
                }
            }

            if (!victim)
            {
                PatrickSkillHelpers.ShowHandFruit(base.characterBody);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!grabResolved)
            {
                return;
            }

            base.StartAimMode(0.5f);

            if (!spinStarted && base.fixedAge >= 0.4f)
            {
                spinStarted = true;
                this.PlayAnimation("FullBody, Override", "hammer_spin_m");
            }

            loopSoundTimer += UnityEngine.Time.fixedDeltaTime;
            if (loopSoundTimer >= 0.75f)
            {
                loopSoundTimer = 0f;
                loopSoundId = Util.PlaySound("Play_Patrick_HammerSpin", gameObject);
            }

            if (!this.isAuthority)
            {
                return;
            }

            PatrickThrowReticle.Show(base.characterBody, victim, UnityEngine.Mathf.Lerp(30f, 70f, this.charge));

            bool releasedEarly = !base.IsKeyDownAuthority();
            bool pastMinimum = base.fixedAge >= 0.4f + 0.3f;
            bool expired = base.fixedAge >= 0.4f + maxCharge + 1f;
            if ((releasedEarly && pastMinimum) || expired)
            {
                float releaseCharge = this.charge;
                float releaseRange = UnityEngine.Mathf.Lerp(30f, 70f, releaseCharge);
                UnityEngine.Vector3 targetPoint;
                UnityEngine.GameObject targetObject;
                targetPoint = PatrickSkillHelpers.FindThrowTargetPoint(base.characterBody, base.GetAimRay(), releaseRange, victim, out targetObject);
                outer.SetNextState(new HammerThrowRelease
                {
                    victim = victim,
                    charge = releaseCharge,
                    targetPoint = targetPoint,
                    targetObject = targetObject
                });
            }
        }

        public override void OnExit()
        {
            PatrickThrowReticle.Hide(base.characterBody);
            if (grabResolved)
            {
                PatrickSkillHelpers.HideHeldFruit(base.characterBody);
            }
            if (grabResolved)
            {
                if (loopSoundId != 0)
                {
                    AkSoundEngine.StopPlayingID(loopSoundId);
                }
            }
            if (grabResolved)
            {
                PatrickCollisionToggle.Release(this.characterMotor);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(grabResolved);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            grabResolved = reader.ReadBoolean();
        }
    }

    public class HammerThrowRelease : BaseSkillState, IPatrickCarryState
    {
        public GameObject victim;
        public float charge;
        public Vector3 targetPoint;
        public GameObject targetObject;
        private float duration;
        private bool hasThrown;

        public GameObject heldVictim => hasThrown ? null : victim;

        public override void OnEnter()
        {
            base.OnEnter();
            PatrickCollisionToggle.Acquire(this.characterMotor);
            duration = 0.6f / attackSpeedStat;
            base.StartAimMode(duration + 0.5f);
            PlayAnimation("FullBody, Override", "hammer_throw_m", "Hammer.playbackRate", duration);

            if (!victim)
            {
                PatrickSkillHelpers.ShowHandFruit(base.characterBody);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasThrown && base.fixedAge >= duration * 0.3f)
            {
                hasThrown = true;
                Throw();
            }

            if (this.isAuthority && base.fixedAge >= duration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            Util.PlaySound("Play_Patrick_HammerRelease", gameObject);
            PatrickSkillHelpers.HideHeldFruit(base.characterBody);

            float releaseRange = UnityEngine.Mathf.Lerp(30f, 70f, charge);
            float blastRadius = UnityEngine.Mathf.Lerp(2f, 8f, charge);
            float damage = UnityEngine.Mathf.Lerp(3f, PatrickConfig.hammerDamage.Value, charge);

            if (victim)
            {
                if (NetworkServer.active)
                {
                    PatrickGrabController controller = PatrickGrabController.GetHeld(victim, base.characterBody);
                    if (controller)
                    {
                        Vector3 start = victim.transform.position;
                        Vector3 end = targetPoint;
                        GameObject endTarget = targetObject;
                        if (PatrickSkillHelpers.ClampEliteThrow(base.characterBody, victim, releaseRange, ref end, ref endTarget))
                        {
                            releaseRange *= PatrickConfig.eliteThrowDistance.Value;
                        }

                        float height = UnityEngine.Mathf.Max(6f, releaseRange * 0.2f);
                        Vector3 velocity = PatrickSkillHelpers.ComputeInterceptArc(start, end, endTarget, height, 100f);
                        controller.Throw(velocity, 100f, damage, blastRadius, base.RollCrit(), endTarget);
                    }
                }
            }
            else if (this.isAuthority)
            {
                PatrickSkillHelpers.FireFruit(gameObject, base.characterBody, base.GetAimRay(), targetPoint, damage * damageStat, base.RollCrit(), targetObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(charge);
            writer.Write(targetPoint);
            writer.Write(targetObject);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            charge = reader.ReadSingle();
            targetPoint = reader.ReadVector3();
            targetObject = reader.ReadGameObject();
        }

        public override void OnExit()
        {
            PatrickSkillHelpers.HideHeldFruit(base.characterBody);
            PatrickCollisionToggle.Release(this.characterMotor);
            base.OnExit();
        }
    }
}
