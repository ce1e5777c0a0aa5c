using KinematicCharacterController;
using PatrickMod.Survivors.Patrick;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;
using Xunit;

namespace PatrickMod.Tests
{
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
            var v = PatrickSkillHelpers.ComputeArcVelocity(start, target, apex, g, out float t);
            var landed = start + v * t + Vector3.down * (0.5f * g * t * t);
            Assert.True((landed - target).magnitude < 1e-3f, $"landed at {landed}");
            Assert.True(v.y * v.y / (2f * g) + start.y >= System.Math.Max(sy, ty) + apex - 1e-3f);
        }

        [Fact]
        public void CollisionToggleRestoresOnlyWhenEveryRequestIsReleasedAndNothingOverlaps()
        {
            var body = Body(Vector3.zero);
            var motor = body.characterMotor;
            int bodies = LayerIndex.playerBody.mask | LayerIndex.enemyBody.mask;
            PatrickCollisionToggle.Acquire(motor);
            PatrickCollisionToggle.Acquire(motor);
            Assert.Equal(0, motor.Motor.CollidableLayers & bodies);
            PatrickCollisionToggle.Release(motor);
            World.Run(0.1f);
            Assert.Equal(0, motor.Motor.CollidableLayers & bodies);

            var other = Body(new Vector3(0.5f, 0f, 0f));   // resting inside Patrick's capsule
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
