/*
 * Scripted throws of the watermelon and Freezy Fruit, and the Hammer-charged throw, each with
 * nothing grabbable in reach. The tests check the projectile's damage as 12 times the
 * coefficients, the blast radius, and the heal burst and orbs when the melon hits no enemy. They
 * also check that a melon which hits an enemy leaves no orbs, that Freezy Fruit freezes except
 * where the target is immune, and that a longer Hammer charge is multiplied by the fruit.
 */
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 8, 9 and the fruit half of 10: the fruit throws with nothing grabbable in reach.</summary>
    public class FruitTests
    {
        [Fact]
        public void WatermelonHealsNearbyAlliesAndDropsOrbsWhenItHitsNoEnemy()
        {
            // Patrick is hurt to 100 of his 160 health. A full-health ally Lemurian stands 2 m
            // beside the aim point, so the melon hits no enemy and heals instead.
            var play = Play.Run("hurt 100;spawn LemurianBody 2 0 3 ally;aim 0 0 3;hold secondary;wait 0.6;status;release secondary;wait 2.3;status;wait 0.7;status;wait 10;status");
            // While secondary is still held, the held fruit's status line ends with its CarryPoint
            // parent.
            Assert.Contains(play.After("status", 1), l => l.StartsWith("object PatrickFruitHeld(Clone)") && l.EndsWith("on CarryPoint"));
            Assert.True(play.Has("projectile: PatrickFruitProjectile fired by PatrickBody damage 84 "), play.ToString()); // 5 x 1.4 x D
            Assert.True(play.Has("blast: r=4 at"));
            Assert.True(play.Has("effect: PatrickWatermelonHealExplosion"));
            Assert.True(play.Has("heal: PatrickBody +24 "));                           // 15% of 160
            Assert.False(play.Has("heal: LemurianBody"));                              // at full health
            int orbs = play.After("status", 2).Count(l => l.StartsWith("object PatrickWatermelonHealOrb(Clone)"));
            Assert.InRange(orbs, 3, 5);
            // The orbs appear at 2.74 s and become collectible 0.65 s later, at 3.39 s. That is
            // after this wait ends at 2.9 s (0.6 + 2.3), so none are picked up yet. The pickup
            // comes during the following 0.7 s wait.
            Assert.DoesNotContain(play.After("wait 2.3"), l => l.Contains("pickup:"));  // orbs at 2.74 s, not collectible before 0.65 s
            Assert.True(play.Has("collected by PatrickBody"));
            Assert.True(play.Has("heal: PatrickBody +8 "));                            // 5% each
            // The last status is at 13.6 s, more than 10 s after the orbs appeared at 2.74 s.
            Assert.DoesNotContain(play.After("status", 4), l => l.Contains("HealOrb"));  // gone after 10 s
        }

        [Fact]
        public void WatermelonThatHitsAnEnemyDropsNoOrbs()
        {
            // Aimed straight at a Lemurian 9 m ahead, the melon strikes an enemy, deals the full
            // 84 and drops no orbs.
            var play = Play.Run("spawn LemurianBody 0 0 9;aim 0 0 9;press secondary;wait 3;status");
            Assert.True(play.Has("damage: LemurianBody -84 "), play.ToString());
            Assert.DoesNotContain(play.After("status"), l => l.Contains("HealOrb"));
        }

        [Fact]
        public void FreezyFruitFreezesWhatItDamagesAtHalfDamage()
        {
            // The Beetle is spawned freezeimmune, so it takes the blast damage with no freeze
            // line. The Lemurian is frozen.
            var play = Play.Run("loadout fruit 1;spawn LemurianBody 0 0 8;spawn BeetleBody 2 0 8 freezeimmune;hold secondary;wait 0.6;status;release secondary;wait 3;status");
            Assert.Contains(play.After("status", 1), l => l.StartsWith("object PatrickFreezyFruitHeld(Clone)"));
            Assert.True(play.Has("projectile: PatrickFreezyFruitProjectile fired by PatrickBody damage 42 "), play.ToString()); // half of 7 x D
            Assert.True(play.Has("blast: r=6 at"));
            Assert.True(play.Has("freeze: LemurianBody for 3 s"));
            Assert.True(play.Has("damage: BeetleBody -42 "));
            Assert.False(play.Has("freeze: BeetleBody"));
            Assert.False(play.Has("heal:"));
            Assert.DoesNotContain(play.After("status", 2), l => l.Contains("HealOrb"));
        }

        [Fact]
        public void HammerFruitCarriesTheChargeAndTheFruitMultiplier()
        {
            // Held 1.3 s: coefficient 6, x 1.4 x D; Freezy Fruit halves it.
            var melon = Play.Run("loadout secondary 1;aim 0 0 10;hold secondary;wait 1.3;status;release secondary;wait 3");
            // With the hammer loadout the held fruit's status line names no parent after " on ",
            // unlike the CarryPoint in the first test.
            Assert.Contains(melon.After("status"), l => l.StartsWith("object PatrickFruitHeld(Clone)") && !l.Contains(" on "));
            // 6 x 1.4 x 12 = 100.8, above the 84 of an uncharged throw.
            Assert.True(melon.Has("projectile: PatrickFruitProjectile fired by PatrickBody damage 100.8 "), melon.ToString());
            Assert.True(melon.Has("blast: r=4 at"));
            var freezy = Play.Run("loadout secondary 1;loadout fruit 1;aim 0 0 10;hold secondary;wait 1.3;release secondary;wait 3");
            // Half of 100.8 gives 50.4, the same halving as 84 to 42 for the plain Freezy throw.
            Assert.True(freezy.Has("projectile: PatrickFreezyFruitProjectile fired by PatrickBody damage 50.4 "), freezy.ToString());
        }
    }
}
