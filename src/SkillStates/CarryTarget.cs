/*
 * Holds either a grabbed victim or a fruit while the skill key stays down, then hands off to
 * ThrowTarget. Entering sets the "isCarrying" animator flag, shows the fruit, grabs the victim on
 * the server and shows the throw reticle for the owning client. Each tick the owning client ends
 * the skill if a carried victim is gone or dead, or, once the minimum hold time has passed and the
 * key is up or the maximum is reached, picks a target and passes the victim, fruit flag and target
 * to ThrowTarget. The victim and fruit flag are serialized so every copy of the state carries the
 * same values.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using R2API;
using KinematicCharacterController;
using UnityEngine.AddressableAssets;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class CarryTarget : BaseSkillState, Components.IPatrickCarryState
    {
        /// <summary>
        /// Exposes the carried object through the carry-state interface; for the whole state this
        /// is the victim field, which is null when a fruit is carried.
        /// </summary>
        public GameObject heldVictim { get { return victim; } }

        public GameObject victim;
        public bool carryingFruit;

        /// <summary>
        /// Set just before handing off to ThrowTarget so OnExit leaves the fruit and carry
        /// animation for the throw to finish.
        /// </summary>
        private bool hasThrown;

        public override void OnEnter()
        {
            base.OnEnter();

            // Paired with the Release call in OnExit, so each entry into this state is matched by
            // exactly one release.
            Components.PatrickCollisionToggle.Acquire(base.characterMotor);

            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                modelAnimator.SetBool("isCarrying", true);
            }

            PlayAnimation("FullBody, Override", "BufferEmpty");

            if (carryingFruit)
            {
                Components.PatrickSkillHelpers.ShowHeldFruit(base.characterBody, base.GetModelChildLocator());
            }

            if (NetworkServer.active && victim)
            {
                Components.PatrickGrabController.Grab(base.characterBody, victim.GetComponent<CharacterBody>());
            }

            if (base.isAuthority)
            {
                PatrickThrowReticle.Show(base.characterBody, victim, PatrickStaticValues.throwDistance);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Runs on every copy before the authority check and is renewed each tick, so the
            // character keeps facing the aim direction for as long as the carry lasts.
            base.StartAimMode(0.5f, false);

            if (!base.isAuthority)
            {
                return;
            }

            // Only a victim carry can end early; a fruit carry has no victim to lose.
            if (!carryingFruit)
            {
                HealthComponent victimHealth = victim ? victim.GetComponent<HealthComponent>() : null;
                if (!victimHealth || !victimHealth.alive)
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }

            // A release counts either when the key goes up or when the configured maximum is hit,
            // so holding forever still throws; a release before carryMinDuration waits until that
            // time and then throws on that tick.
            bool released = !base.IsKeyDownAuthority() || base.fixedAge >= PatrickConfig.carryMaxDuration.Value;
            if (base.fixedAge >= PatrickStaticValues.carryMinDuration && released)
            {
                hasThrown = true;
                Vector3 targetPoint = Components.PatrickSkillHelpers.FindThrowTargetPoint(base.characterBody, base.GetAimRay(), PatrickStaticValues.throwDistance, victim, out GameObject targetObject);
                outer.SetNextState(new ThrowTarget
                {
                    victim = victim,
                    targetPoint = targetPoint,
                    targetObject = targetObject,
                    fruitInHand = carryingFruit
                });
            }
        }

        public override void OnExit()
        {
            PatrickThrowReticle.Hide(base.characterBody);

            // When the state ends without a throw, such as when the victim dies or the state is
            // interrupted, the fruit and carry flag are cleared here; after a throw ThrowTarget
            // clears them.
            if (!hasThrown)
            {
                Components.PatrickSkillHelpers.HideHeldFruit(base.characterBody);
            }

            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator && !hasThrown)
            {
                modelAnimator.SetBool("isCarrying", false);
            }

            Components.PatrickCollisionToggle.Release(base.characterMotor);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(carryingFruit);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            carryingFruit = reader.ReadBoolean();
        }
    }
}
