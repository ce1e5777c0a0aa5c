/*
 * Checks the grab, arc, sweep, homing and collision rules directly in this process against World,
 * without starting the host. The constructor gives each test a freshly reset World. Each test
 * builds GameObjects by hand and calls the static helpers on PatrickSkillHelpers,
 * PatrickFruitHitQuery and PatrickCollisionToggle, advancing time with World.Run where a rule
 * depends on it.
 */
using KinematicCharacterController;
using PatrickMod.Survivors.Patrick;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>
    /// DisableParallelization also keeps this collection from running in parallel with any other
    /// collection.
    /// </summary>
    [CollectionDefinition("World", DisableParallelization = true)]
    public class WorldCollection { }

    /// <summary>
    /// The rules the jobs rest on, run in this process on the stand-in world without loading the
    /// plug-in; one at a time, since the world is shared.
    /// </summary>
    [Collection("World")]
    public class WorldTests
    {
        public WorldTests() { World.Reset(); World.Output = null; }

        /// <summary>
        /// Builds an enemy-layer body; with withMotor it wires a capsule into a
        /// KinematicCharacterMotor and that into a CharacterMotor, the chain the body's
        /// characterMotor then exposes.
        /// </summary>
        private static CharacterBody Body(Vector3 at, bool withMotor = true)
        {
            var go = new GameObject("Body") { layer = LayerIndex.enemyBody.intVal };
            go.transform.position = at;
            if (withMotor)
            {
                var capsule = go.AddComponent<CapsuleCollider>();
                go.AddComponent<KinematicCharacterMotor>().Capsule = capsule;
                go.AddComponent<CharacterMotor>().Motor = go.GetComponent<KinematicCharacterMotor>();
            }
            return go.AddComponent<CharacterBody>();
        }

        [Fact]
        public void OnlyPlainMonstersWithAMotorCanBeGrabbed()
        {
            Assert.True(PatrickSkillHelpers.CanBeGrabbed(Body(Vector3.zero)));
            var champion = Body(Vector3.zero); champion.isChampion = true;
            var player = Body(Vector3.zero); player.isPlayerControlled = true;
            var boss = Body(Vector3.zero); boss.isBoss = true;
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(champion));
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(player));
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(boss)); // no config bound: bosses stay out
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(Body(Vector3.zero, false)));
            // A body that already carries a PatrickGrabController counts as held and is refused.
            var held = Body(Vector3.zero); held.gameObject.AddComponent<PatrickGrabController>();
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(held));
            Assert.False(PatrickSkillHelpers.CanBeGrabbed(null));
        }

        [Theory]
        [InlineData(0f, 0f, 0f, 12f, 0f, 20f, 6f, 100f)]
        [InlineData(0f, 5f, 0f, -3f, 0f, 8f, 1f, 9.81f)]
        [InlineData(0f, 0f, 0f, 0f, 10f, 3f, 2f, 30f)]
        public void AnArcLandsAtItsTarget(float sx, float sy, float sz, float tx, float ty, float tz, float apex, float g)
        {
            var start = new Vector3(sx, sy, sz); var target = new Vector3(tx, ty, tz);
            // t is the flight time; the check replays start + v t - ½ g t² and requires landing
            // within 0.001, then requires the peak v.y²/(2g) above start to clear the higher end
            // by apex.
            var v = PatrickSkillHelpers.ComputeArcVelocity(start, target, apex, g, out float t);
            var landed = start + v * t + Vector3.down * (0.5f * g * t * t);
            Assert.True((landed - target).magnitude < 1e-3f, $"landed at {landed}");
            Assert.True(v.y * v.y / (2f * g) + start.y >= System.Math.Max(sy, ty) + apex - 1e-3f);
        }

        /// <summary>
        /// A box collider on the world layer, centred on the z axis at the given distance.
        /// </summary>
        private static Collider Wall(string name, float z)
        {
            var go = new GameObject(name) { layer = LayerIndex.world.intVal };
            go.transform.position = new Vector3(0f, 0f, z);
            return go.AddComponent<BoxCollider>();
        }

        [Fact]
        public void FruitSweepReportsTheNearestHitItDoesNotIgnore()
        {
            var near = Wall("near", 3f);
            var far = Wall("far", 6f);
            int mask = LayerIndex.world.mask;
            // Sweeping a 0.35 radius from the origin to z = 10 reports the nearer wall; an ignore
            // predicate that skips it yields the far wall, and one that skips everything yields
            // null.
            Assert.Same(near, PatrickFruitHitQuery.FirstHit(Vector3.zero, new Vector3(0f, 0f, 10f), 0.35f, mask, null));
            Assert.Same(far, PatrickFruitHitQuery.FirstHit(Vector3.zero, new Vector3(0f, 0f, 10f), 0.35f, mask, c => c == near));
            Assert.Null(PatrickFruitHitQuery.FirstHit(Vector3.zero, new Vector3(0f, 0f, 10f), 0.35f, mask, c => true));
            // A sweep ending at z = 1 is expected to stop before the wall at 3.
            Assert.Null(PatrickFruitHitQuery.FirstHit(Vector3.zero, new Vector3(0f, 0f, 1f), 0.35f, mask, null));
            Assert.Null(PatrickFruitHitQuery.FirstHit(new Vector3(0f, 0f, 3f), Vector3.zero, 0.35f, mask, null)); // no step, no hit
        }

        [Fact]
        public void HomingSteersTowardsTheTargetWithinItsCap()
        {
            var target = new GameObject("target");
            target.transform.position = new Vector3(0f, 0f, 20f);
            // With velocity along +x and the target 20 m along +z, the acceleration must pull
            // towards +z and against x, and never exceed 160.
            var turn = PatrickSkillHelpers.HomingAcceleration(Vector3.zero, new Vector3(10f, 0f, 0f), target, 9.81f);
            Assert.True(turn.z > 0f && turn.x < 0f, turn.ToString());
            Assert.True(turn.magnitude <= 160.001f);
            // Close to the target with a fast velocity pointing away, the correction saturates at
            // exactly the 160 cap.
            var close = PatrickSkillHelpers.HomingAcceleration(new Vector3(0f, 0f, 19.9f), new Vector3(0f, 40f, -40f), target, 100f);
            Assert.Equal(160f, close.magnitude, 2);
            // At the target with no velocity, or with no target at all, no acceleration is
            // applied.
            Assert.Equal(Vector3.zero, PatrickSkillHelpers.HomingAcceleration(new Vector3(0f, 0f, 20f), Vector3.zero, target, 9.81f));
            Assert.Equal(Vector3.zero, PatrickSkillHelpers.HomingAcceleration(Vector3.zero, Vector3.forward, null, 9.81f));
        }

        [Fact]
        public void CollisionToggleRestoresOnlyWhenEveryRequestIsReleasedAndNothingOverlaps()
        {
            var body = Body(Vector3.zero);
            var motor = body.characterMotor;
            int bodies = LayerIndex.playerBody.mask | LayerIndex.enemyBody.mask;
            // Two acquires clear the player and enemy body layers, and releasing one leaves them
            // cleared because a request is still held.
            PatrickCollisionToggle.Acquire(motor);
            PatrickCollisionToggle.Acquire(motor);
            Assert.Equal(0, motor.Motor.CollidableLayers & bodies);
            PatrickCollisionToggle.Release(motor);
            World.Run(0.1f);
            Assert.Equal(0, motor.Motor.CollidableLayers & bodies);

            var other = Body(new Vector3(0.5f, 0f, 0f));   // resting inside Patrick's capsule
            // With every request released but a body still overlapping, restoring waits, and it
            // happens only once that body is destroyed.
            PatrickCollisionToggle.Release(motor);
            PatrickCollisionToggle.Release(motor);          // one too many: ignored
            World.Run(1f);
            Assert.Equal(0, motor.Motor.CollidableLayers & bodies);
            Object.DestroyImmediate(other.gameObject);
            World.Run(0.1f);
            Assert.Equal(bodies, motor.Motor.CollidableLayers & bodies);

            PatrickCollisionToggle.Acquire(motor);
            PatrickCollisionToggle.Release(motor);
            Body(new Vector3(0.5f, 0f, 0f));
            World.Run(2.1f);                                // past the 2 s window it restores anyway
            Assert.Equal(bodies, motor.Motor.CollidableLayers & bodies);
        }
    }
}
