/*
 * Runs the host through the secondary skill and checks grabbing, carrying and throwing from the
 * printed events. It covers the carry slow and the collision change, the blast and its damage, the
 * cooldown, and Hammer Throw charge scaling. It also covers aim-based homing with and without its
 * reticle asset, which bodies can be grabbed, where a thrown elite lands, and the automatic throw
 * after the carry limit. Damage is traced from D = 12 plus a share of the thrown Lemurian's 80
 * health.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 6, 7 and the enemy half of 10: grabbing, carrying and throwing an enemy.</summary>
    public class ThrowTests
    {
        [Fact]
        public void PickUpCarryAndThrowAnEnemy()
        {
            var play = Play.Run("spawn LemurianBody 0 0 3;spawn BeetleBody 0 0 15;hold secondary;wait 0.6;status;release secondary;wait 1.2;status;wait 3;status;wait 1");
            // The first line after the first status is Patrick's own; while carrying, speed 5.25
            // is three quarters of the registered move speed 7, and his motor lets bodies pass.
            var carrying = play.After("status", 1).ToArray();
            Assert.Contains("speed 5.25", carrying[0]);
            Assert.Contains("buffs [PatrickCarryingEnemy]", carrying[0]);
            Assert.Contains("Weapon:CarryTarget", carrying[0]);
            Assert.Contains("bodies-pass", carrying[0]);
            Assert.Contains("Body:StunState", carrying.Single(l => l.StartsWith("LemurianBody")));
            // 5 x D (12) + 10% of the Lemurian's 80 health, to enemies within 5 m, then a 1 s stun.
            Assert.True(play.Has("blast: r=5 at"), play.ToString());
            Assert.True(play.Has("base 68 team Player"));
            // The Beetle spawned 15 m out takes the whole 68 base.
            Assert.True(play.Has("damage: BeetleBody -68 "));
            Assert.True(play.Has("stun: LemurianBody for 1 s"));
            Assert.True(play.Has("buff: PatrickBody - PatrickCarryingEnemy"));
            var thrown = play.After("status", 2).ToArray();
            Assert.Contains("speed 7", thrown[0]);
            Assert.DoesNotContain("bodies-pass", thrown[0]);
            // The 4 s cooldown starts when the throw state ends (1.40 s), so the skill is back at 5.40 s.
            Assert.True(play.Has("5.40  skill: PatrickBody PatrickPickUpThrow ready"), play.ToString());
        }

        [Fact]
        public void HammerThrowScalesWithCharge()
        {
            // Held 1.3 s: charge (1.3 - 0.7) / 1.2 = 0.5, so coefficient 6 and a 5 m blast:
            // 6 x D + 10% of 80 x 6/9.
            var half = Play.Run("loadout secondary 1;spawn LemurianBody 0 0 3;spawn GolemBody 0 0 40;hold secondary;wait 1.3;release secondary;wait 3");
            Assert.True(half.Has("blast: r=5 at"), half.ToString());
            // 6 x 12 = 72 plus 8 x 6/9 = 5.33 gives 77.33, and the Golem 40 m out still takes it.
            Assert.True(half.Has("base 77.33 team Player"));
            Assert.True(half.Has("damage: GolemBody -77.33 "));

            // Held on: it releases itself at 2.9 s with full charge, 9 x D + 8 in an 8 m blast.
            var full = Play.Run("loadout secondary 1;spawn LemurianBody 0 0 3;hold secondary;wait 5");
            // At full charge the coefficient is 9: 9 x 12 = 108 plus the full 8 gives base 116,
            // and the spin sound repeats at least four times during the long hold.
            Assert.True(full.Has("2.96  state: PatrickBody [Weapon] HammerThrowCharge -> HammerThrowRelease"), full.ToString());
            Assert.True(full.Has("blast: r=8 at"));
            Assert.True(full.Has("base 116 team Player"));
            Assert.True(full.Count("sound: Play_Patrick_HammerSpin") >= 4);
        }

        [Fact]
        public void TheReticleMarksTheEnemyNearTheAimAndTheThrowHomesOnIt()
        {
            // aim 1 2 25 points near the Golem at (1, 0, 25), so the reticle is placed at x = 1
            // and the throw hits the Golem for 68.
            var play = Play.Run("spawn LemurianBody 0 0 3;spawn GolemBody 1 0 25;aim 1 2 25;hold secondary;wait 0.6;status;release secondary;wait 2");
            Assert.Contains("object PatrickTargetHand(Clone) at (1.00,", play.After("status").Single(l => l.Contains("PatrickTargetHand")));
            Assert.True(play.Has("damage: GolemBody -68 "), play.ToString());

            // With PatrickTargetHand renamed in the copied bundle, the host logs its absence and
            // places no reticle, and the throw still deals its 68.
            var noHand = Play.Run("spawn LemurianBody 0 0 3;hold secondary;wait 0.6;status;release secondary;wait 2", (host, config) =>
            {
                string bundle = Path.Combine(host, "AssetBundles", "patrickbundle");
                File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("\"PatrickTargetHand\"", "\"SomethingElse\""));
            });
            Assert.True(noHand.Has("PatrickTargetHand missing from the bundle; no lock-on hand"), noHand.ToString());
            Assert.DoesNotContain(noHand.After("status"), l => l.Contains("PatrickTargetHand"));
            Assert.True(noHand.Has("base 68 team Player"));
        }

        [Fact]
        public void ChampionsAndBossesWhenTurnedOffAreNotGrabbed()
        {
            // A champion is not grabbed, and the secondary shows a held fruit object instead.
            var champion = Play.Run("spawn BeetleQueen2Body 0 0 4;hold secondary;wait 0.6;status");
            Assert.False(champion.Has("stun: BeetleQueen2Body"));
            Assert.Contains(champion.After("status"), l => l.StartsWith("object PatrickFruitHeld(Clone)"));

            const string boss = "spawn LemurianBody 0 0 3 boss;hold secondary;wait 0.6;status";
            // A boss is grabbed under the default config; writing Grab Teleporter Bosses = false
            // turns that off, and the fruit is held instead.
            Assert.True(Play.Run(boss).Has("stun: LemurianBody"));
            var off = Play.Run(boss, (host, config) => File.WriteAllText(Path.Combine(config, PatrickPlugin.MODUID + ".cfg"), "[Patrick]\nGrab Teleporter Bosses = false\n"));
            Assert.False(off.Has("stun: LemurianBody"), off.ToString());
            Assert.Contains(off.After("status"), l => l.StartsWith("object PatrickFruitHeld(Clone)"));
        }

        [Fact]
        public void AnEliteLandsWithinTheEliteFractionOfTheThrow()
        {
            var play = Play.Run("spawn LemurianBody 0 0 3 elite;aim 0 0 20;hold secondary;wait 0.6;release secondary;wait 2;status");
            var lemurian = play.After("status").Single(l => l.StartsWith("LemurianBody"));
            // Reads the z coordinate from the Lemurian's 'at (x, y, z)' status text, parsing with
            // the invariant culture so the decimal point reads the same in any locale.
            float z = float.Parse(lemurian.Split("at (")[1].Split(')')[0].Split(", ")[2], System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(z, 5f, 7f); // 0.35 x the 20 m throw
        }

        [Fact]
        public void AHeldEnemyIsThrownByItselfAfterTheCarryLimit()
        {
            var play = Play.Run("spawn LemurianBody 0 0 3;hold secondary;wait 6");
            // With the secondary held and never released, the carry state hands over to the throw
            // on its own at 5.08 s.
            Assert.True(play.Has("5.08  state: PatrickBody [Weapon] CarryTarget -> ThrowTarget"), play.ToString());
        }
    }
}
