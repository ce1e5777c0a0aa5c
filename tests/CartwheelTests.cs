/*
 * Scripted plays of the Cartwheel and Macho Cartwheel utility skills, checked against the
 * timestamped event lines they print. The tests cover the hit at once and on a repeat, the forward
 * roll and passing through bodies, the end on release or at the time cap, the skid and cooldown,
 * and for the Macho variant the armour buff and the turning shield model. Each status command is
 * read back by its order in the script.
 */
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 11 and 12: Cartwheel and Macho Cartwheel.</summary>
    public class CartwheelTests
    {
        [Fact]
        public void CartwheelRollsHitsEveryHalfSecondAndEndsOnRelease()
        {
            // The Lemurian stands 1.5 m ahead and is hit as the roll starts. The Beetle at 5.25 m
            // is first hit at 0.52 s, once the roll has carried him that far. The first status
            // falls mid-roll at 0.6 s and the second comes 0.5 s after release.
            var play = Play.Run("spawn LemurianBody 0 0 1.5;spawn BeetleBody 0 0 5.25;hold utility;wait 0.6;status;release utility;wait 0.5;status;wait 6");
            Assert.True(play.Has("0.04  damage: LemurianBody -12 "), play.ToString());   // 1.0 x D at once
            Assert.True(play.Has("0.52  damage: LemurianBody -12 "));                     // and every 0.5 s
            Assert.True(play.Has("0.52  damage: BeetleBody -12 "));
            // The lines from the first status, taken while the roll is still running.
            var rolling = play.After("status", 1).First();
            Assert.Contains("Body:Cartwheel", rolling);
            Assert.Contains("bodies-pass", rolling);
            Assert.Contains("at (0.00, 0.00, 5.8", rolling);                              // 1.5 x 7 m/s along his facing
            Assert.True(play.Has("0.64  anim: PatrickBody FullBody, Override -> cartwheel_end"));
            Assert.True(play.Has("0.64  sound: Play_bison_charge_attack_end_skid on PatrickBody"));
            Assert.True(play.Has("6.62  skill: PatrickBody PatrickCartwheel ready"));      // 6 s from the end
            // After release the body is no longer marked bodies-pass, so passing through bodies
            // lasts only as long as the roll.
            Assert.DoesNotContain("bodies-pass", play.After("status", 2).First());
        }

        [Fact]
        public void ATapRollsForAtLeastAThirdOfASecondAndAHoldStopsAtTheLimit()
        {
            // A press lasts one step, yet the Cartwheel state holds until 0.36 s. A hold of 4 s is
            // cut off at 3.06 s, so a minimum and a maximum roll time both apply.
            var tap = Play.Run("press utility;wait 1");
            Assert.True(tap.Has("0.36  state: PatrickBody [Body] Cartwheel -> PatrickMain"), tap.ToString());
            var hold = Play.Run("hold utility;wait 4");
            Assert.True(hold.Has("3.06  state: PatrickBody [Body] Cartwheel -> PatrickMain"), hold.ToString());
        }

        [Fact]
        public void MachoCartwheelArmoursAndShieldsPatrickForTheRoll()
        {
            // The statuses fall at 0.3 s and 0.4 s, inside the roll, and at 3.4 s, after the roll
            // has ended at 2.56 s. This lets one play check the buff both on and off.
            var play = Play.Run("loadout utility 1;spawn LemurianBody 0 0 1.5;hold utility;wait 0.3;status;wait 0.1;status;wait 3;status");
            var rolling = play.After("status", 1).ToArray();
            // 102 is the 22 armour seen after the roll plus 80 while PatrickCartwheelArmor is on.
            Assert.Contains("armor 102", rolling[0]);
            Assert.Contains("buffs [PatrickCartwheelArmor]", rolling[0]);
            Assert.Contains("CartwheelShield on", rolling.Single(l => l.Contains("model:")));
            Assert.NotEqual(rolling.Single(l => l.Contains("model:")), play.After("status", 2).Single(l => l.Contains("model:"))); // domes turning
            // With D = 12, as the -12 of a 1.0 hit shows in the plain Cartwheel test, 0.8 x 12
            // gives 9.6.
            Assert.True(play.Has("damage: LemurianBody -9.6 "), play.ToString());         // 0.8 x D
            Assert.True(play.Has("2.56  state: PatrickBody [Body] MachoCartwheel -> PatrickMain"));
            Assert.True(play.Has("buff: PatrickBody - PatrickCartwheelArmor"));
            var after = play.After("status", 3).ToArray();
            Assert.Contains("armor 22", after[0]);
            Assert.Contains("CartwheelShield off", after.Single(l => l.Contains("model:")));
        }
    }
}
