/*
 * Picks who Patrick can grab and where a throw should land, computes launch and homing velocities
 * for thrown objects, fires fruit projectiles, turns back enemy projectiles, and poses the
 * held-fruit visuals. Grab and throw lookups both start from a BullseyeSearch and then narrow the
 * results. A grab is checked against each candidate's collider, while a throw falls back from the
 * locked reticle target, to a narrow aim cone, to a ground point. The arc helpers chain together:
 * ComputeInterceptArc repeatedly calls FlattenedApex and ComputeArcVelocity, and FireFruit feeds
 * the result into the projectile. Fruit visuals are tracked by HeldFruit marker components on the
 * body, so every Show call first runs HideHeldFruit.
 */
using PatrickMod.Survivors.Patrick.SkillStates;
using RoR2;
using RoR2.Projectile;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// Proximity grab lookup, projectile reflection, arc aiming, and held-fruit visuals.
    /// </summary>
    public static class PatrickSkillHelpers
    {
        public static CharacterBody FindGrabTarget(CharacterBody self, Vector3 forward)
        {
            if (!self) return null;
            var origin = self.corePosition;
            // Pitch is dropped so the angle test is horizontal only; a near-vertical aim falls
            // back to the body's own facing.
            forward.y = 0f;
            if (forward.sqrMagnitude < 1e-3f) forward = self.transform.forward;
            forward.Normalize();

            // Uses the config entry when it is bound, otherwise the static 5.5 m.
            var reach = PatrickConfig.grabReach != null ? PatrickConfig.grabReach.Value : PatrickStaticValues.grabReach;

            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = false,
                filterByDistinctEntity = true,
                searchOrigin = origin,
                searchDirection = forward,
                minDistanceFilter = 0f,
                maxDistanceFilter = reach + 8f,
                maxAngleFilter = 180f,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self.gameObject);

            CharacterBody best = null;
            var bestScore = float.MaxValue;
            foreach (var hurtBox in search.GetResults())
            {
                // Skips hurtboxes with no health component and bodies that are already dead.
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive) continue;
                var body = hurtBox.healthComponent.body;
                if (!CanBeGrabbed(body)) continue;

                // Height and distance are measured to the collider point nearest the core, not to
                // the body centre, so large enemies count from their surface. The height must lie
                // between -2.5 m and 4 m relative to the core.
                var victimPoint = hurtBox.collider ? hurtBox.collider.ClosestPoint(origin) : hurtBox.transform.position;
                var toVictim = victimPoint - origin;
                var height = toVictim.y;
                if (height < PatrickStaticValues.grabMinHeight || height > PatrickStaticValues.grabMaxHeight) continue;

                var dist = toVictim.magnitude;
                if (dist > reach + 0.01f) continue;

                var bodyDir = body.corePosition - origin;
                bodyDir.y = 0f;
                // The angle is measured to the body's core on the horizontal plane. A body almost
                // straight above or below counts as 0°.
                var angle = bodyDir.sqrMagnitude > 0.01f ? Vector3.Angle(forward, bodyDir) : 0f;
                // Within 1 m the facing limit is ignored, so an enemy pressed against Patrick can
                // be grabbed from any side.
                if (dist > 1f && angle > PatrickStaticValues.grabAngle) continue;

                // Any world geometry between the core and the contact point blocks the grab.
                if (Physics.Linecast(origin, victimPoint, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;

                // One degree weighs like 3 cm of distance. A target at 3 m and 20° scores 3.6, and
                // one at 2 m and 50° scores 3.5, so the nearer one wins despite the wider angle.
                var score = dist + angle * 0.03f;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = body;
                }
            }
            return best;
        }

        /// <summary>
        /// Champions and player-controlled bodies are never grabbable. Bosses qualify only when the
        /// grabBosses config exists and is true. A body needs a character motor or a rigidbody, and
        /// is refused if it already carries a PatrickGrabController.
        /// </summary>
        public static bool CanBeGrabbed(CharacterBody body)
        {
            if (!body) return false;
            if (body.isChampion || body.isPlayerControlled) return false;
            if (body.isBoss && (PatrickConfig.grabBosses == null || !PatrickConfig.grabBosses.Value)) return false;
            if (!body.characterMotor && !body.rigidbody) return false;
            if (body.GetComponent<PatrickGrabController>()) return false;
            return true;
        }

        /// <summary>
        /// Aimed throws use the crosshair target. No target: land at the crosshair's ground point.
        /// </summary>
        public static Vector3 FindThrowTargetPoint(CharacterBody self, Ray aimRay, float distance, GameObject ignore)
            => FindThrowTargetPoint(self, aimRay, distance, ignore, out _);

        /// <summary>
        /// Tries the reticle's locked hurtbox first unless it belongs to ignore, then the aim cone
        /// search. A found target yields its live core point, or the hurtbox position if it is
        /// dead. With no target, the result is the ground point. targetObject is null in the ground
        /// case.
        /// </summary>
        public static Vector3 FindThrowTargetPoint(CharacterBody self, Ray aimRay, float distance, GameObject ignore, out GameObject targetObject)
        {
            var hurtBox = PatrickThrowReticle.GetLocked(self);
            if (!hurtBox || (ignore && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == ignore))
                hurtBox = FindThrowTarget(self, aimRay, distance, ignore);

            targetObject = hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null;
            if (hurtBox && TryGetHomingPoint(targetObject, out var homingPoint)) { return homingPoint; }
            if (hurtBox) { return hurtBox.transform.position; }

            return FindThrowGroundPoint(aimRay, distance);
        }

        /// <summary>
        /// Returns false for a null target or one whose HealthComponent reports dead. An object
        /// with no HealthComponent still succeeds, using a CharacterBody's core or else its
        /// transform.
        /// </summary>
        public static bool TryGetHomingPoint(GameObject target, out Vector3 point)
        {
            point = Vector3.zero;
            if (!target) { return false; }
            var health = target.GetComponent<HealthComponent>();
            if (health && !health.alive) { return false; }
            var body = health ? health.body : target.GetComponent<CharacterBody>();
            point = body ? body.corePosition : target.transform.position;
            return true;
        }

        /// <summary>Best-effort linear velocity of the target, used for moving interception.</summary>
        public static Vector3 GetTargetVelocity(GameObject target)
        {
            // Checked in order: the character motor velocity, the body's rigidbody, a Rigidbody on
            // the object itself, and zero when none exists.
            if (!target) { return Vector3.zero; }
            var health = target.GetComponent<HealthComponent>();
            var body = health ? health.body : target.GetComponent<CharacterBody>();
            if (body && body.characterMotor) { return body.characterMotor.velocity; }
            if (body && body.rigidbody) { return body.rigidbody.velocity; }
            var rigid = target.GetComponent<Rigidbody>();
            return rigid ? rigid.velocity : Vector3.zero;
        }

        /// <summary>
        /// Per-tick steering acceleration that homes a flying projectile onto a moving target. The
        /// aim point is led by the target's velocity so a fast body intercepts instead of arcing past.
        /// </summary>
        public static Vector3 HomingAcceleration(Vector3 pos, Vector3 vel, GameObject target, float gravity)
        {
            // The aim point is led by target velocity times the time to go, dist / speed. Example:
            // at speed 20 and 30 m away, the time is 1.5 s, so a target moving sideways at 4 m/s
            // is aimed 6 m ahead.
            if (!TryGetHomingPoint(target, out var point)) { return Vector3.zero; }
            // The 15 m/s floor keeps the lead and the desired velocity meaningful after the arc
            // has bled speed.
            var speed = Mathf.Max(vel.magnitude, PatrickStaticValues.throwHomingMinSpeed);
            var dist = Vector3.Distance(pos, point);
            var lead = GetTargetVelocity(target) * (dist / speed);
            var toTarget = point + lead - pos;
            if (toTarget.sqrMagnitude < 1e-4f) { return Vector3.zero; }
            const float turnRate = PatrickStaticValues.throwHomingTurnRate;
            var desiredVel = toTarget.normalized * speed;
            // The gain boost is 12 / dist, clamped to 0.35–5. That gives 1 at 12 m, 0.5 at 24 m,
            // the 0.35 floor past about 34 m, and the 5 cap inside 2.4 m. The total gain is 2.5
            // times this boost.
            var turnBoost = Mathf.Clamp(PatrickStaticValues.throwHomingFalloff / Mathf.Max(dist, 0.1f), 0.35f, 5f);
            var steer = (desiredVel - vel) * (turnRate * turnBoost);
            // The expression reduces to clamp01(turnBoost - 0.35). Gravity is added back along up
            // with no share at a boost of 0.35, 65% at 12 m, and the full share once the boost
            // reaches 1.35.
            steer += Vector3.up * gravity * Mathf.Clamp01(turnRate * turnBoost / turnRate - 0.35f);
            // Capped at 160 m/s² so a point-blank target cannot snap the trajectory.
            return Vector3.ClampMagnitude(steer, PatrickStaticValues.throwHomingMaxAccel);
        }

        /// <summary>
        /// Iterates the launch velocity so the projectile arrives at the target's moving position
        /// (plain ground: half-circle sweep; cliff drops: clean parabola).
        /// </summary>
        public static Vector3 ComputeInterceptArc(Vector3 start, Vector3 point, GameObject target, float apexHeight, float g)
        {
            // This is a fixed-point loop of four passes. Each pass solves the arc to the current
            // intercept, then moves the intercept to where the target will be after that flight
            // time. A stationary target converges on the first pass. A live target's core replaces
            // the given point.
            var targetVel = GetTargetVelocity(target);
            if (target && TryGetHomingPoint(target, out var homing)) { point = homing; }
            var intercept = point;
            var velocity = Vector3.zero;
            for (var i = 0; i < 4; i++)
            {
                var apex = FlattenedApex(start, intercept, apexHeight);
                velocity = ComputeArcVelocity(start, intercept, apex, g, out var flight);
                intercept = point + targetVel * flight;
            }
            return velocity;
        }

        /// <summary>
        /// Lowers the apex as the aim climbs. A climb of 0 or less keeps apexHeight; a climb of 6 m
        /// or more gives min(apexHeight, 1). Example: apexHeight 3 and a climb of 3 m give lerp(3,
        /// 1, 0.5) = 2.
        /// </summary>
        private static float FlattenedApex(Vector3 start, Vector3 aim, float apexHeight)
        {
            const float minApex = 1f;
            const float maxClimbDoubling = 6f;
            var climb = aim.y - start.y;
            return Mathf.Lerp(apexHeight, Mathf.Min(apexHeight, minApex), Mathf.Clamp01(climb / maxClimbDoubling));
        }

        /// <summary>
        /// Uses a line-of-sight 7° cone with range max(distance × 1.25, 60), sorted by angle so the
        /// target nearest the crosshair comes first. It returns null when nothing qualifies.
        /// </summary>
        public static HurtBox FindThrowTarget(CharacterBody self, Ray aimRay, float distance, GameObject ignore)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true,
                filterByDistinctEntity = true,
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                maxDistanceFilter = Mathf.Max(distance * 1.25f, PatrickStaticValues.throwLockOnRange),
                maxAngleFilter = PatrickStaticValues.throwLockOnAngle,
                sortMode = BullseyeSearch.SortMode.Angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self.gameObject);
            if (ignore) search.FilterOutGameObject(ignore);
            return search.GetResults().FirstOrDefault();
        }

        /// <summary>
        /// Crosshair ground/obstacle hit, or a point along the aim line,
        /// snapped down to the ground below it when there is any.
        /// </summary>
        private static Vector3 FindThrowGroundPoint(Ray aimRay, float distance)
        {
            // Only the fallback point uses this clamped direction; the first raycast still follows
            // the full aim ray.
            var dir = aimRay.direction;
            dir.y = Mathf.Max(dir.y, -0.5f);

            Vector3 point;
            if (Physics.Raycast(aimRay, out var hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = hit.point;
            else
                point = aimRay.origin + dir.normalized * distance;

            // Snap to ground directly under the crosshair point and the aim line.
            if (Physics.Raycast(point + Vector3.up * 2f, Vector3.down, out var groundHit, 30f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = groundHit.point;

            return point;
        }

        /// <summary>
        /// Launch velocity that reaches <paramref name="target"/> under Unity gravity (<paramref name="g"/> > 0).
        /// Total time = traveling up apexHeight then falling to target (true parabola, not symmetric).
        /// </summary>
        public static Vector3 ComputeArcVelocity(Vector3 start, Vector3 target, float apexHeight, float g)
            => ComputeArcVelocity(start, target, apexHeight, g, out _);

        /// <summary>
        /// The apex sits apexHeight above the higher endpoint. vy = sqrt(2g·up) rises to it, and t
        /// is the rise time plus the fall time to the target. Example: g 20, equal heights, apex 3
        /// give vy 10.95 and t 1.095 s, so a 20 m horizontal gap needs 18.26 m/s.
        /// </summary>
        public static Vector3 ComputeArcVelocity(Vector3 start, Vector3 target, float apexHeight, float g, out float t)
        {
            var apexY = Mathf.Max(start.y, target.y) + apexHeight;
            // The 0.1 m floors keep vy and the fall time above zero when the apex coincides with
            // an endpoint.
            var up = Mathf.Max(0.1f, apexY - start.y);
            var down = Mathf.Max(0.1f, apexY - target.y);
            var vy = Mathf.Sqrt(2f * g * up);
            t = vy / g + Mathf.Sqrt(2f * down / g);
            var h = target - start;
            h.y = 0f;
            return h / t + Vector3.up * vy;
        }

        /// <summary>
        /// Launches from 2 m above the core on an intercept arc with a 3 m apex under Unity's
        /// gravity. It returns without firing when the chosen prefab or the body is missing.
        /// </summary>
        public static void FireFruit(GameObject owner, CharacterBody body, Ray aimRay, Vector3 target, float damage, bool crit, GameObject homingTarget = null)
        {
            var freezy = PatrickFruitSelection.IsFreezy(body);
            var prefab = freezy ? PatrickAssets.freezyFruitProjectilePrefab : PatrickAssets.fruitProjectilePrefab;
            if (!prefab || !body) return;

            var muzzle = body.corePosition + Vector3.up * 2f;
            var g = -Physics.gravity.y;
            var vel = ComputeInterceptArc(muzzle, target, homingTarget, 3f, g);
            var info = new FireProjectileInfo
            {
                projectilePrefab = prefab,
                target = homingTarget,
                position = muzzle,
                rotation = Util.QuaternionSafeLookRotation(vel),
                owner = owner,
                damage = damage * PatrickConfig.fruitDamageBoost.Value * (freezy ? 0.5f : 1f),
                force = 800f,
                crit = crit,
                speedOverride = vel.magnitude,
                useSpeedOverride = true
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        /// <summary>
        /// Runs on the server only. It boxes each hitbox by its lossy scale on the projectile
        /// layers, including triggers. It skips projectiles with no team filter, those on Patrick's
        /// team, and Patrick's own, then reflects or destroys each remaining match. Once reflected,
        /// a projectile met again in a later hitbox is skipped because its team has already
        /// switched.
        /// </summary>
        public static int DeflectProjectiles(CharacterBody self, HitBoxGroup group, Vector3 aimDirection, bool reflect)
        {
            if (!NetworkServer.active || !self || !group || group.hitBoxes == null) return 0;

            var myTeam = self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.Player;
            var count = 0;
            var mask = LayerIndex.projectile.mask | LayerIndex.projectileWorldOnly.mask;
            foreach (var hitBox in group.hitBoxes)
            {
                if (!hitBox) continue;
                var tr = hitBox.transform;
                foreach (var c in Physics.OverlapBox(tr.position, tr.lossyScale * 0.5f, tr.rotation, mask, QueryTriggerInteraction.Collide))
                {
                    var pc = c.GetComponentInParent<ProjectileController>();
                    if (!pc || !pc.teamFilter || pc.teamFilter.teamIndex == myTeam || pc.owner == self.gameObject)
                        continue;

                    if (reflect)
                        Reflect(self, pc, aimDirection);
                    else
                        Object.Destroy(pc.gameObject);

                    count++;
                }
            }
            return count;
        }

        /// <summary>Belly Bump reflect: damage is the max of original and owner damage, plus 25% speed.</summary>
        private static void Reflect(CharacterBody self, ProjectileController pc, Vector3 aimDirection)
        {
            // The team and owner are switched before anything else, so the projectile now hits
            // Patrick's enemies and credits him.
            pc.teamFilter.teamIndex = self.teamComponent.teamIndex;
            pc.owner = self.gameObject;

            var pd = pc.GetComponent<ProjectileDamage>();
            // Example: original damage 12 and Patrick's damage 15 give 15 × 1 = 15.
            if (pd) pd.damage = Mathf.Max(pd.damage, self.damage) * PatrickStaticValues.reflectDamageMultiplier;

            var outDir = aimDirection.normalized;
            pc.transform.rotation = Util.QuaternionSafeLookRotation(outDir);

            var rigid = pc.GetComponent<Rigidbody>();
            // The speed is the larger of the rigidbody speed and ProjectileSimple's desired speed.
            // Only the rigidbody path has a 20 m/s floor, so a stalled projectile leaves at 25
            // m/s.
            var baseSpeed = rigid ? rigid.velocity.magnitude : 0f;
            var simple = pc.GetComponent<ProjectileSimple>();
            if (simple)
            {
                baseSpeed = Mathf.Max(baseSpeed, simple.desiredForwardSpeed);
                simple.desiredForwardSpeed = baseSpeed * PatrickStaticValues.reflectSpeedMultiplier;
                simple.SetForwardSpeed(simple.desiredForwardSpeed);
            }
            if (rigid) rigid.velocity = outDir * Mathf.Max(baseSpeed, 20f) * PatrickStaticValues.reflectSpeedMultiplier;

            var tracker = pc.GetComponent<ProjectileTargetComponent>();
            // Clearing the tracked target stops a homing projectile from turning back toward its
            // old target.
            if (tracker) tracker.target = null;
        }

        /// <summary>Fruit shown at Patrick's carry point, or above him when there is none.</summary>
        public static void ShowHeldFruit(CharacterBody body, ChildLocator locator)
        {
            // Any earlier fruit visual is cleared first. The new one parents to CarryPoint, or 3 m
            // above the body's root when there is no carry point. The HeldFruit marker records it
            // for HideHeldFruit.
            if (!body || !PatrickFruitSelection.Visual(body)) return;
            HideHeldFruit(body);

            var carryPoint = locator ? locator.FindChild("CarryPoint") : null;
            var fruit = Object.Instantiate(PatrickFruitSelection.Visual(body), carryPoint ? carryPoint : body.transform);
            fruit.transform.localPosition = carryPoint ? Vector3.zero : new Vector3(0f, 3f, 0f);
            fruit.transform.localRotation = Quaternion.identity;

            var held = body.gameObject.AddComponent<HeldFruit>();
            held.visual = fruit;
        }

        public static void HideHeldFruit(CharacterBody body)
        {
            if (!body) return;
            // Removes every HeldFruit marker and its visual, whether it came from ShowHeldFruit or
            // ShowHandFruit.
            foreach (var held in body.GetComponents<HeldFruit>())
            {
                if (held.visual) Object.Destroy(held.visual);
                Object.Destroy(held);
            }
        }

        /// <summary>Fist slightly outside the hammer — radius of hammer fruit plus body radius, at fist height.</summary>
        public static void GetHandHoldPose(CharacterBody owner, float heldRadius, out Vector3 position, out Quaternion rotation)
        {
            // The fist is placed at fist height, pushed out from the core along the spine's
            // horizontal forward by max(fist horizontal offset, body radius) + heldRadius + 1.2.
            // Example: a fist 1 m out with a 0.65 radius gives 2.85 m, when the body radius is
            // under 1 m.
            var mesh = owner.modelLocator ? owner.modelLocator.modelTransform : null;
            var locator = mesh ? mesh.GetComponent<ChildLocator>() : null;
            var handL = locator ? locator.FindChild("HandL") : null;
            var handR = locator ? locator.FindChild("HandR") : null;

            var body = owner.corePosition;
            var meshForward = mesh ? mesh.forward : owner.transform.forward;
            meshForward.y = 0f;
            if (meshForward.sqrMagnitude < 1e-3f) meshForward = Vector3.forward;
            meshForward.Normalize();

            // The midpoint of both hands is used, or 1.2 m ahead at core height when either hand
            // is missing.
            var fistPoint = handL && handR ? (handL.position + handR.position) * 0.5f : body + meshForward * 1.2f;
            var horizFromBody = fistPoint - body;
            horizFromBody.y = 0f;

            // Hammer head is offset forward along held arm — use Spine, not wrist, so fist sits outside the head.
            Transform spine = handL;
            // Walks up from HandL to an ancestor named Spine. Without one, including when there is
            // no left hand, the mesh forward is used.
            while (spine && spine.name != "Spine")
                spine = spine.parent;
            var outward = spine ? spine.forward : meshForward;
            outward.y = 0f;
            outward = outward.sqrMagnitude > 1e-6f ? outward.normalized : meshForward;

            var outwardOffset = Mathf.Max(0f, heldRadius) + PatrickStaticValues.hammerHoldOutward;
            var horizDist = Mathf.Max(horizFromBody.magnitude + outwardOffset, owner.radius + outwardOffset);

            position = new Vector3(body.x, fistPoint.y, body.z) + outward * horizDist;
            rotation = Util.QuaternionSafeLookRotation(outward);
        }

        /// <summary>Client cosmetic: fruit at the fist in front of Patrick for the charge, on every machine.</summary>
        public static void ShowHandFruit(CharacterBody body)
        {
            // The visual is left unparented. HandFruitFollower moves it each LateUpdate instead,
            // and it is still registered as HeldFruit so HideHeldFruit removes it.
            if (!body || !PatrickFruitSelection.Visual(body)) return;
            HideHeldFruit(body);

            var fruit = Object.Instantiate(PatrickFruitSelection.Visual(body));
            var follower = fruit.AddComponent<HandFruitFollower>();
            follower.owner = body;

            var held = body.gameObject.AddComponent<HeldFruit>();
            held.visual = fruit;
        }

        private class HandFruitFollower : MonoBehaviour
        {
            public CharacterBody owner;
            private void LateUpdate()
            {
                // The visual destroys itself once its owner body is gone, so no orphan stays in
                // the scene.
                if (!owner) { Destroy(gameObject); return; }
                PatrickSkillHelpers.GetHandHoldPose(owner, PatrickStaticValues.hammerFruitHoldRadius, out var pos, out var rot);
                transform.SetPositionAndRotation(pos, rot);
            }
        }

        /// <summary>
        /// A marker that links a body to its spawned fruit visual, used only by the Show and Hide
        /// helpers.
        /// </summary>
        private class HeldFruit : MonoBehaviour
        {
            public GameObject visual;
        }
        /// <summary>True when the victim's body is an elite (any type).</summary>
        public static bool IsElite(GameObject victim)
        {
            // A null victim, or one with no CharacterBody, counts as not elite.
            var body = victim ? victim.GetComponent<CharacterBody>() : null;
            return body && body.isElite;
        }

        /// <summary>
        /// Elite cap for Throw Harder: aiming at an elite throws to 35% of the normal distance.
        /// Returns false when the victim is not elite (target untouched).
        /// </summary>
        public static bool ClampEliteThrow(CharacterBody owner, GameObject victim, float normalDistance, ref Vector3 targetPoint, ref GameObject homingTarget)
        {
            // The cap is the config fraction, or 0.35, of normalDistance measured horizontally
            // from the feet; 20 m becomes 7 m. A target already within the cap stays unchanged.
            // Otherwise the landing moves to the cap, drops onto ground within 30 m below a point
            // 4 m up, and homing is cleared so the throw flies to that point.
            if (!IsElite(victim)) { return false; }
            var fraction = PatrickConfig.eliteThrowDistance != null ? PatrickConfig.eliteThrowDistance.Value : PatrickStaticValues.eliteThrowDistanceMultiplier;
            var cappedDistance = normalDistance * fraction;
            var from = owner.footPosition;
            var toward = targetPoint - from;
            toward.y = 0f;
            if (toward.magnitude <= cappedDistance) { return false; }
            var landing = from + toward.normalized * cappedDistance;
            if (Physics.Raycast(landing + Vector3.up * 4f, Vector3.down, out var hit, 30f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) { landing = hit.point; }
            targetPoint = landing;
            homingTarget = null;
            return true;
        }
    }
}
