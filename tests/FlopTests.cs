/*
 * Scripted plays of Belly Flop and Macho Headbutt Flop that read the base damage and stuns out of
 * the printed blast, stun and damage lines. Belly Flop's base grows with the height fallen, both
 * from the hop alone and from a 10 m ledge. Its outer ring stuns and damages each grounded enemy
 * once, and it spares an enemy standing on a block above the impact. The Macho variant keeps a
 * flat base, and its stun grows with the drop instead.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 13 and 14: Belly Flop and Macho Headbutt Flop.</summary>
    public class FlopTests
    {
        /// <summary>
        /// Takes the single blast line of the given radius and parses the number after " base "
        /// with the invariant culture. Single throws if no such line exists or if there is more
        /// than one.
        /// </summary>
        private static float Base(Play play, string radius) =>
            float.Parse(play.With("blast: r=" + radius + " ").Single().Split(" base ")[1].Split(' ')[0], CultureInfo.InvariantCulture);

        [Fact]
        public void BellyFlopScalesWithTheFallAndItsRingStunsEachGroundedEnemyOnce()
        {
            var flat = Play.Run("spawn LemurianBody 0 0 2;spawn BeetleBody 6 0 0;block 0 0 -5 3 3.5 3;spawn LemurianBody 0 3.5 -5;press special;wait 3");
            Assert.True(flat.Has("state: PatrickBody [Body] BellyFlopStart -> BellyFlopFall"), flat.ToString());
            // 60 is 5 x 12, so the quotient is 1 + 0.15 x metres fallen. The accepted range 1.5 to
            // 2.2 allows a drop of about 3.3 to 8 m.
            float multiplier = Base(flat, "3.5") / 60f;                              // 5 x D x (1 + 0.15 x metres)
            Assert.InRange(multiplier, 1.5f, 2.2f);                                  // the hop's own drop, about 5 m
            // The Beetle stands 6 m to the side, in the ring but outside the 3.5 m blast. Exactly
            // one stun and one damage line show it is hit a single time.
            Assert.Equal(1, flat.Count("stun: BeetleBody for 2 s"));
            Assert.Equal(1, flat.Count("damage: BeetleBody"));
            // The :0.## format rounds to at most two decimals, so it matches the damage as it is
            // printed.
            Assert.True(flat.Has($"damage: BeetleBody -{18f * multiplier:0.##} "), flat.ToString()); // 1.5 x D x the same multiplier
            Assert.False(flat.Has("LemurianBody2 -"));                               // 3.5 m above the impact
            Assert.False(flat.Has("stun: LemurianBody2"));
            Assert.False(flat.Has("damage: PatrickBody"));
            Assert.True(flat.Has("state: PatrickBody [Body] BellyFlopLand -> PatrickMain"));

            // Patrick starts on top of a 10 m block and walks forward for 0.4 s before pressing
            // special, so the flop lands at the block's foot beside the Lemurian 6 m out.
            var ledge = Play.Run("block 0 0 0 4 10 4;teleport 0 10 0;wait 0.5;spawn LemurianBody 0 0 6;move 0 1;wait 0.4;press special;move 0 0;wait 3");
            // 0.15 x 10 m adds 1.5 to the multiplier of the flat run, with 0.1 of slack either
            // side.
            Assert.InRange(Base(ledge, "3.5") / 60f, multiplier + 1.4f, multiplier + 1.6f); // 10 m more of drop
            Assert.False(ledge.Has("damage: PatrickBody"));                          // landing at 48 m/s, no fall damage
        }

        [Fact]
        public void MachoHeadbuttHitsFlatAndStunsLongerForTheDrop()
        {
            var play = Play.Run("loadout special 1;spawn LemurianBody 0 0 3;spawn BeetleBody 7 0 0;press special;wait 3");
            // 78 is 6.5 x 12. Assert.Equal needs that exact value, so no fall term may enter the
            // base.
            Assert.Equal(78f, Base(play, "4.5"));                                    // 6.5 x D whatever the drop
            var stun = play.With("stun: LemurianBody for ").Single();
            // Looks up the stun line's position in Lines and checks that the line just before it
            // is the landing transition.
            Assert.Contains("MachoHeadbuttFall -> MachoHeadbuttLand", play.Lines[play.Lines.ToList().IndexOf(stun) - 1]); // at once on landing
            Assert.True(play.Has("damage: BeetleBody -9 "), play.ToString());        // ring 0.75 x D
            float seconds = float.Parse(play.With("stun: BeetleBody for ").Single().Split(" for ")[1].Split(' ')[0], CultureInfo.InvariantCulture);
            // Solving 1.5 + 0.075 x h for the bounds 1.8 and 2 gives a drop of about 4 to 6.7 m.
            Assert.InRange(seconds, 1.8f, 2f);                                       // 1.5 + 0.075 x about 5 m
            Assert.True(play.Has("1.52  state: PatrickBody [Body] MachoHeadbuttLand -> PatrickMain"));
        }
    }
}
