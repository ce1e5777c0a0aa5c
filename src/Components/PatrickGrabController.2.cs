using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using KinematicCharacterController;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// server-authoritative state for a grabbed enemy:
    /// - Carried: victim's authoritative position is set to the owner's carry point (or hands) every tick
    /// - Flying: victim is thrown as a projectile (ballistic arc + homing on throw target) and sphere-cast
    ///   against the world each tick; on impact, other enemies, or max flight time, an explosion happens at that point.
    /// </summary>
    public class PatrickGrabController : MonoBehaviour
    {
        public CharacterBody ownerBody;
        public CharacterBody victimBody;

        private Mode mode;
        private Transform carryPoint;
        private float age;
        private EntityStateMachine ownerWeaponMachine;
        private float notHeldTimer;
        private Vector3 flightStart;
        private Vector3 flightVelocity;
        private float flightGravity;
        private float flightTime;
        private Vector3 lastPosition;
        private GameObject homingTarget;
        private float blastDamageCoefficient;
        private float blastRadius;
        private bool isCrit;

        public bool holdInHands;

        public bool isCarried { get { return mode == Mode.Carried; } }

        public static PatrickGrabController Grab(CharacterBody owner, CharacterBody victim)
        {
            if (!NetworkServer.active || !owner || !victim)
            {
                return null;
            }

            PatrickGrabController existing = victim.GetComponent<PatrickGrabController>();
            if (existing)
            {
                if (existing.mode != Mode.Done)
                {
                    return null;
                }
                Destroy(existing);
            }

            PatrickGrabController controller = victim.gameObject.AddComponent<PatrickGrabController>();
            controller.ownerBody = owner;
            controller.victimBody = victim;
            controller.carryPoint = FindCarryPoint(owner);
            controller.ownerWeaponMachine = EntityStateMachine.FindByCustomName(owner.gameObject, "Weapon");

            Stun(victim, PatrickConfig.carryMaxDuration.Value + 2f);
            owner.AddBuff(PatrickBuffs.carryingEnemy);

            return controller;
        }

        private static Transform FindCarryPoint(CharacterBody owner)
        {
            ModelLocator modelLocator = owner.modelLocator;
            if (modelLocator && modelLocator.modelTransform)
            {
                ChildLocator childLocator = modelLocator.modelTransform.GetComponent<ChildLocator>();
                if (childLocator)
                {
                    Transform point = childLocator.FindChild("CarryPoint");
                    if (point)
                    {
                        return point;
                    }
                }
            }
            return null;
        }

        private Vector3 GetCarryPosition()
        {
            float radius = victimBody ? victimBody.radius : 1f;
            if (holdInHands)
            {
                Vector3 hand;
                Quaternion handRotation;
                Components.PatrickSkillHelpers.GetHandHoldPose(ownerBody, radius, out hand, out handRotation);
                return hand;
            }
            if (carryPoint)
            {
                return carryPoint.position + Vector3.up * radius;
            }
            float ownerExtent = ownerBody.characterMotor ? ownerBody.characterMotor.capsuleHeight : 2f;
            return ownerBody.transform.position + Vector3.up * (ownerExtent * 0.5f + radius + 0.3f);
        }

        public void Release()
        {
            if (mode != Mode.Carried)
            {
                return;
            }

            mode = Mode.Done;
            ClearOwnerBuff();
            if (victimBody)
            {
                Stun(victimBody, 0.5f);
            }
            Destroy(this);
        }

        public void Throw(Vector3 velocity, float gravity, float damageCoefficient, float radius, bool crit, GameObject target = null)
        {
            homingTarget = target;

            if (mode != Mode.Carried)
            {
                return;
            }

            ClearOwnerBuff();

            mode = Mode.Flying;
            flightStart = victimBody ? victimBody.transform.position : GetCarryPosition();
            lastPosition = flightStart;
            flightVelocity = velocity;
            flightGravity = gravity;
            flightTime = 0f;
            blastDamageCoefficient = damageCoefficient;
            blastRadius = radius;
            isCrit = crit;

            if (victimBody)
            {
                Stun(victimBody, 4f);
            }
        }

        private void ClearOwnerBuff()
        {
            if (ownerBody && ownerBody.HasBuff(PatrickBuffs.carryingEnemy))
            {
                ownerBody.RemoveBuff(PatrickBuffs.carryingEnemy);
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                Destroy(this);
                return;
            }

            if (!victimBody || !victimBody.healthComponent || !victimBody.healthComponent.alive)
            {
                ClearOwnerBuff();
                Destroy(this);
                return;
            }

            age += Time.fixedDeltaTime;

            switch (mode)
            {
                case Mode.Carried:
                    if (!ownerBody || !ownerBody.healthComponent || !ownerBody.healthComponent.alive)
                    {
                        Release();
                        return;
                    }
                    if (!OwnerStateHoldsVictim())
                    {
                        notHeldTimer += Time.fixedDeltaTime;
                        if (notHeldTimer > 0.3f)
                        {
                            Release();
                            return;
                        }
                    }
                    else
                    {
                        notHeldTimer = 0f;
                    }
                    SetVictimPosition(GetCarryPosition());
                    break;

                case Mode.Flying:
                    flightTime += Time.fixedDeltaTime;
                    Vector3 acceleration = Vector3.down * flightGravity;
                    acceleration += Components.PatrickSkillHelpers.HomingAcceleration(lastPosition, flightVelocity, homingTarget, flightGravity);
                    flightVelocity += acceleration * Time.fixedDeltaTime;
                    Vector3 nextPosition = lastPosition + flightVelocity * Time.fixedDeltaTime;
                    Vector3 step = nextPosition - lastPosition;
                    RaycastHit hit;
                    if (step.sqrMagnitude > 0.0001f && Physics.SphereCast(lastPosition, Mathf.Max(0.2f, victimBody.radius * 0.5f), step.normalized, out hit, step.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        SetVictimPosition(hit.point + hit.normal * victimBody.radius);
                        Explode(hit.point);
                        return;
                    }
                    if ((flightTime > 0.12f && HitsOtherEnemy(nextPosition)) || flightTime >= 3f)
                    {
                        SetVictimPosition(nextPosition);
                        Explode(nextPosition);
                        return;
                    }
                    SetVictimPosition(nextPosition);
                    lastPosition = nextPosition;
                    break;
            }
        }

        private void LateUpdate()
        {
            if (!NetworkServer.active || mode != Mode.Carried || !holdInHands || !ownerBody || !victimBody)
            {
                return;
            }
            Vector3 hand;
            Quaternion handRotation;
            Components.PatrickSkillHelpers.GetHandHoldPose(ownerBody, victimBody.radius, out hand, out handRotation);
            SetVictimPosition(hand);
            if (victimBody.characterDirection)
            {
                victimBody.characterDirection.forward = handRotation * Vector3.forward;
            }
            if (victimBody.characterMotor)
            {
                victimBody.characterMotor.Motor.SetRotation(handRotation, true);
            }
            else if (victimBody.rigidbody)
            {
                victimBody.rigidbody.rotation = handRotation;
            }
            else
            {
                victimBody.transform.rotation = handRotation;
            }
        }

        private bool OwnerStateHoldsVictim()
        {
            if (!ownerWeaponMachine)
            {
                return true;
            }
            IPatrickCarryState state = ownerWeaponMachine.state as IPatrickCarryState;
            return state != null && state.heldVictim == victimBody.gameObject;
        }

        public static PatrickGrabController GetHeld(GameObject victim, CharacterBody owner)
        {
            if (!victim)
            {
                return null;
            }
            PatrickGrabController controller = victim.GetComponent<PatrickGrabController>();
            return (controller && controller.isCarried && controller.ownerBody == owner) ? controller : null;
        }

        private bool HitsOtherEnemy(Vector3 position)
        {
            if (!ownerBody)
            {
                return false;
            }
            Collider[] hits = Physics.OverlapSphere(position, victimBody.radius + 0.5f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            TeamIndex ownerTeam = ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : TeamIndex.Player;
            foreach (Collider collider in hits)
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (!hurtBox || !hurtBox.healthComponent || hurtBox.healthComponent == victimBody.healthComponent)
                {
                    continue;
                }
                CharacterBody hitBody = hurtBox.healthComponent.body;
                if (hitBody && hitBody.teamComponent && hitBody.teamComponent.teamIndex != ownerTeam)
                {
                    return true;
                }
            }
            return false;
        }

        private void Explode(Vector3 position)
        {
            mode = Mode.Done;

            if (ownerBody)
            {
                new BlastAttack
                {
                    attacker = ownerBody.gameObject,
                    inflictor = ownerBody.gameObject,
                    teamIndex = ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : TeamIndex.Player,
                    baseDamage = blastDamageCoefficient * ownerBody.damage,
                    baseForce = 800f,
                    bonusForce = Vector3.up * 400f,
                    position = position,
                    radius = blastRadius,
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = isCrit,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageType.Generic,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }

            if (PatrickAssets.throwImpactEffect)
            {
                EffectManager.SpawnEffect(PatrickAssets.throwImpactEffect, new EffectData
                {
                    origin = position,
                    scale = blastRadius
                }, true);
            }
            if (PatrickAssets.throwImpactSoundEvent)
            {
                EffectManager.SimpleSoundEffect(PatrickAssets.throwImpactSoundEvent.index, position, true);
            }

            // victim wasn't killed by the blast - leave it briefly stunned in place
            if (victimBody)
            {
                ZeroVictimVelocity();
                Stun(victimBody, 1f);
            }

            Destroy(this);
        }

        private void SetVictimPosition(Vector3 position)
        {
            if (victimBody.characterMotor)
            {
                victimBody.characterMotor.Motor.SetPosition(position, true);
                victimBody.characterMotor.velocity = Vector3.zero;
            }
            else if (victimBody.rigidbody)
            {
                victimBody.rigidbody.position = position;
                victimBody.rigidbody.velocity = Vector3.zero;
                victimBody.rigidbody.angularVelocity = Vector3.zero;
            }
            else
            {
                victimBody.transform.position = position;
            }
        }

        private void ZeroVictimVelocity()
        {
            if (victimBody.characterMotor)
            {
                victimBody.characterMotor.velocity = Vector3.zero;
            }
            else if (victimBody.rigidbody)
            {
                victimBody.rigidbody.velocity = Vector3.zero;
            }
        }

        public static void Stun(CharacterBody body, float duration)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            SetStateOnHurt setStateOnHurt = body.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt && setStateOnHurt.canBeStunned)
            {
                setStateOnHurt.SetStun(duration);
            }
        }

        private void OnDestroy()
        {
            if (mode == Mode.Carried)
            {
                ClearOwnerBuff();
            }
        }

        private enum Mode
        {
            Carried,
            Flying,
            Done
        }
    }
}
