/*
 * Server-side controller added to a grabbed enemy that moves it through three modes. In Carried it
 * follows the owner's carry pose. Throw switches it to Flying, where it integrates a ballistic,
 * optionally homing path. In Done it is finished and removes itself. The owner's carrying buff is
 * added on Grab and cleared on every way out of Carried. The victim is kept stunned throughout.
 * Carrying lasts only while the owner's Weapon state machine reports this victim as held, with a
 * 0.3 s grace. A flight ends in one blast when it hits world geometry, touches another enemy, or
 * has lasted 3 s.
 */
using KinematicCharacterController;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.Components {
    public class PatrickGrabController : MonoBehaviour {
        public CharacterBody ownerBody;
        public CharacterBody victimBody;
        Mode mode;
        Transform carryPoint;
        float age;
        EntityStateMachine ownerWeaponMachine;
        /// <summary>
        /// Seconds in a row that the owner's weapon state has not claimed this victim. Reset
        /// whenever it does.
        /// </summary>
        float notHeldTimer;
        // Flight state
        Vector3 flightStart;
        Vector3 flightVelocity;
        float flightGravity;
        float flightTime;
        Vector3 lastPosition;
        GameObject homingTarget;
        float blastDamage;
        float blastRadius;
        bool isCrit;
        public bool holdInHands;

        public bool isCarried { get { return mode == Mode.Carried; } }

        public static PatrickGrabController Grab(CharacterBody owner, CharacterBody victim) {
            if (!NetworkServer.active || !owner || !victim) {
                return null;
            }
            // A victim already carried or in flight cannot be grabbed again. A finished controller
            // is replaced.
            var existing = victim.GetComponent<PatrickGrabController>();
            if (existing) {
                if (existing.mode != Mode.Done) {
                    return null;
                }
                Destroy(existing);
            }
            var controller = victim.gameObject.AddComponent<PatrickGrabController>();
            controller.ownerBody = owner;
            controller.victimBody = victim;
            controller.carryPoint = FindCarryPoint(owner);
            controller.ownerWeaponMachine = EntityStateMachine.FindByCustomName(owner.gameObject, "Weapon");
            // The stun outlasts the longest carry by 2 s, so the victim cannot act while held.
            Stun(victim, PatrickConfig.carryMaxDuration.Value + 2f);
            owner.AddBuff(PatrickBuffs.carryingEnemy);
            return controller;
        }

        public static PatrickGrabController GetHeld(GameObject victim, CharacterBody owner) {
            if (!victim) {
                return null;
            }
            var controller = victim.GetComponent<PatrickGrabController>();
            // Returns a controller only while it is carrying and only for the given owner.
            return controller && controller.isCarried && controller.ownerBody == owner ? controller : null;
        }

        static Transform FindCarryPoint(CharacterBody owner) {
            var model = owner.modelLocator;
            if (model && model.modelTransform) {
                var locator = model.modelTransform.GetComponent<ChildLocator>();
                if (locator) {
                    var point = locator.FindChild("CarryPoint");
                    if (point) {
                        return point;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the hand pose first, then the model's CarryPoint child, then a point above the
        /// owner. For example, with a capsule height of 2 and a victim radius of 1, that point is 1
        /// + 1 + 0.3 = 2.3 above the owner's transform.
        /// </summary>
        Vector3 GetCarryPosition() {
            float bodyRadius = victimBody ? victimBody.radius : 1f;
            if (holdInHands) {
                PatrickSkillHelpers.GetHandHoldPose(ownerBody, bodyRadius, out var pose, out _);
                return pose;
            }
            if (carryPoint) {
                // Spot transform is at feet; lift the victim so their center roughly sits over it.
                return carryPoint.position + Vector3.up * bodyRadius;
            }
            float ownerHeight = ownerBody.characterMotor ? ownerBody.characterMotor.capsuleHeight : 2f;
            return ownerBody.transform.position + Vector3.up * (ownerHeight * 0.5f + bodyRadius + 0.3f);
        }

        public void Release() {
            if (mode != Mode.Carried) {
                return;
            }
            mode = Mode.Done;
            ClearOwnerBuff();
            if (victimBody) {
                // A short stun lets the dropped victim recover quickly.
                Stun(victimBody, 0.5f);
            }
            Destroy(this);
        }

        public void Throw(Vector3 velocity, float gravity, float damageCoefficient,
                          float radius, bool crit, GameObject target = null) {
            homingTarget = target;
            // Only a carried victim can be thrown. Later calls have no effect apart from replacing
            // homingTarget.
            if (mode != Mode.Carried) {
                return;
            }
            ClearOwnerBuff();
            mode = Mode.Flying;
            flightStart = victimBody ? victimBody.transform.position : GetCarryPosition();
            lastPosition = flightStart;
            flightVelocity = velocity;
            flightGravity = gravity;
            flightTime = 0f;
            // Hand throws scale impact by the share of the hammer coefficient. For example, a
            // coefficient of 4 with a hammer damage of 8 gives 0.5. The clamp keeps the scale
            // between 0 and 1, and the 0.01 floor avoids dividing by zero.
            float impactScale = holdInHands
                ? Mathf.Clamp01(damageCoefficient / Mathf.Max(0.01f, PatrickConfig.hammerDamage.Value))
                : 1f;
            blastDamage = PatrickThrowRules.EnemyImpactDamage(ownerBody.damage * damageCoefficient, victimBody.healthComponent.fullHealth,
                                                              PatrickConfig.enemyThrowHealthFraction.Value, impactScale);
            blastRadius = radius;
            isCrit = crit;
            if (victimBody) {
                // Keeps the victim stunned for the whole flight, which lasts at most 3 s.
                Stun(victimBody, 4f);
            }
        }

        void ClearOwnerBuff() {
            if (ownerBody && ownerBody.HasBuff(PatrickBuffs.carryingEnemy)) {
                ownerBody.RemoveBuff(PatrickBuffs.carryingEnemy);
            }
        }

        void FixedUpdate() {
            if (!NetworkServer.active) {
                // Only the server moves the victim, so copies on clients remove themselves.
                Destroy(this);
                return;
            }
            // A dead or missing victim ends the grab in any mode; only a carry still holds the
            // owner's carrying buff, and Done keeps OnDestroy from clearing it a second time.
            if (!victimBody || !victimBody.healthComponent || !victimBody.healthComponent.alive) {
                if (mode == Mode.Carried) {
                    ClearOwnerBuff();
                }
                mode = Mode.Done;
                Destroy(this);
                return;
            }
            age += Time.fixedDeltaTime;
            switch (mode) {
                case Mode.Carried:
                    if (!ownerBody || !ownerBody.healthComponent || !ownerBody.healthComponent.alive) {
                        Release();
                        return;
                    }
                    // The grace period absorbs brief state changes on the owner. At a 0.02 s step,
                    // the victim is released on the 16th step in a row without a claim.
                    if (!OwnerStateHoldsVictim()) {
                        notHeldTimer += Time.fixedDeltaTime;
                        if (notHeldTimer > 0.3f) {
                            Release();
                            return;
                        }
                    } else {
                        notHeldTimer = 0f;
                    }
                    SetVictimPosition(GetCarryPosition());
                    break;
                case Mode.Flying:
                    flightTime += Time.fixedDeltaTime;
                    var acceleration = Vector3.down * flightGravity;
                    acceleration += PatrickSkillHelpers.HomingAcceleration(lastPosition, flightVelocity, homingTarget, flightGravity);
                    // The velocity is updated before the position, using gravity plus any homing
                    // pull from the last position.
                    flightVelocity += acceleration * Time.fixedDeltaTime;
                    Vector3 next = lastPosition + flightVelocity * Time.fixedDeltaTime;
                    // Wall impact via a cheap sphere sweep over the flight path.
                    Vector3 delta = next - lastPosition;
                    if (delta.sqrMagnitude > 0.0001f &&
                        Physics.SphereCast(lastPosition, Mathf.Max(0.2f, victimBody.radius * 0.5f), delta.normalized, out var hit, delta.magnitude,
                                           LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                        // The victim is placed one radius off the surface along the hit normal so
                        // it does not end up inside the wall.
                        SetVictimPosition(hit.point + hit.normal * victimBody.radius);
                        Explode(hit.point);
                        return;
                    }
                    // The enemy check waits 0.12 s so nearby enemies at the throw start do not set
                    // it off. The 3 s limit ends flights that never hit anything.
                    if ((flightTime > 0.12f && HitsOtherEnemy(next)) || flightTime >= PatrickStaticValues.throwFlightMaxTime) {
                        SetVictimPosition(next);
                        Explode(next);
                        return;
                    }
                    SetVictimPosition(next);
                    lastPosition = next;
                    break;
            }
        }

        void LateUpdate() {
            // Runs after animation so a victim held in the hands follows the current hand pose and
            // rotation each frame. This overrides the position set in FixedUpdate.
            if (!NetworkServer.active || mode != Mode.Carried || !holdInHands || !ownerBody || !victimBody) {
                return;
            }
            PatrickSkillHelpers.GetHandHoldPose(ownerBody, victimBody.radius, out var pose, out var rotation);
            SetVictimPosition(pose);
            if (victimBody.characterDirection) {
                victimBody.characterDirection.forward = rotation * Vector3.forward;
            }
            if (victimBody.characterMotor) {
                victimBody.characterMotor.Motor.SetRotation(rotation, true);
            } else if (victimBody.rigidbody) {
                victimBody.rigidbody.rotation = rotation;
            } else {
                victimBody.transform.rotation = rotation;
            }
        }

        bool OwnerStateHoldsVictim() {
            if (!ownerWeaponMachine) {
                // With no Weapon state machine, the carry is never dropped for lack of a claim.
                // Only owner death or Release ends it.
                return true;
            }
            var carryState = ownerWeaponMachine.state as IPatrickCarryState;
            return carryState != null && carryState.heldVictim == victimBody.gameObject;
        }

        bool HitsOtherEnemy(Vector3 position) {
            if (!ownerBody) {
                return false;
            }
            var hits = Physics.OverlapSphere(position, victimBody.radius + 0.5f, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            // Any body whose team differs from the owner's counts as an enemy. An owner with no
            // team component is treated as the Player team.
            var ownerTeam = ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : TeamIndex.Player;
            foreach (var hit in hits) {
                var hurtBox = hit.GetComponent<HurtBox>();
                // The thrown victim's own hurt boxes are skipped so it cannot collide with itself.
                if (!hurtBox || !hurtBox.healthComponent || hurtBox.healthComponent == victimBody.healthComponent) {
                    continue;
                }
                var hitBody = hurtBox.healthComponent.body;
                if (hitBody && hitBody.teamComponent && hitBody.teamComponent.teamIndex != ownerTeam) {
                    return true;
                }
            }
            return false;
        }

        void Explode(Vector3 position) {
            // Setting Done first keeps OnDestroy from treating this as a carry.
            mode = Mode.Done;
            if (ownerBody) {
                new BlastAttack {
                    attacker = ownerBody.gameObject,
                    inflictor = ownerBody.gameObject,
                    teamIndex = ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : TeamIndex.Player,
                    baseDamage = blastDamage,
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
            if (PatrickAssets.throwImpactEffect) {
                EffectManager.SpawnEffect(PatrickAssets.throwImpactEffect, new EffectData {
                    origin = position,
                    scale = blastRadius
                }, true);
            }
            if (PatrickAssets.throwImpactSoundEvent) {
                EffectManager.SimpleSoundEffect(PatrickAssets.throwImpactSoundEvent.index, position, true);
            }
            if (victimBody) {
                ZeroVictimVelocity();
                Stun(victimBody, PatrickStaticValues.thrownStunDuration);
            }
            Destroy(this);
        }

        void SetVictimPosition(Vector3 position) {
            if (victimBody.characterMotor) {
                // The move bypasses interpolation and clears velocity, so the motor does not carry
                // momentum between forced positions.
                victimBody.characterMotor.Motor.SetPosition(position, true);
                victimBody.characterMotor.velocity = Vector3.zero;
            } else if (victimBody.rigidbody) {
                victimBody.rigidbody.position = position;
                victimBody.rigidbody.velocity = Vector3.zero;
                victimBody.rigidbody.angularVelocity = Vector3.zero;
            } else {
                victimBody.transform.position = position;
            }
        }

        void ZeroVictimVelocity() {
            if (victimBody.characterMotor) {
                victimBody.characterMotor.velocity = Vector3.zero;
            } else if (victimBody.rigidbody) {
                victimBody.rigidbody.velocity = Vector3.zero;
            }
        }

        public static void Stun(CharacterBody body, float duration) {
            if (!NetworkServer.active || !body) {
                return;
            }
            var stun = body.GetComponent<SetStateOnHurt>();
            // Bodies that cannot be stunned are left alone.
            if (stun && stun.canBeStunned) {
                stun.SetStun(duration);
            }
        }

        void OnDestroy() {
            // Covers removal while carrying by any route other than Release, so the owner never
            // keeps the carrying buff.
            if (mode == Mode.Carried) {
                ClearOwnerBuff();
            }
        }

        enum Mode { Carried, Flying, Done }
    }
}
