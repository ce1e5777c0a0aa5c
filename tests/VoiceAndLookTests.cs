/*
 * Checks voice, death, skins and the menu display. Host runs assert the voice lines on jumps,
 * hurts and level-ups, the death state and its line, and the mesh and idle variant per skin, with
 * a skin dropped when its mesh is missing. They also assert the display prefab and its fallback.
 * VoiceRuleTests instead calls PatrickVoice directly in this process to check that a new line is
 * refused while the last one still plays.
 */
using System.IO;
using System.Linq;
using PatrickMod.Survivors.Patrick;
using UnityEngine;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 15 to 18: voice and jumps, death, skins with the idle variant, the menu display.</summary>
    public class VoiceAndLookTests
    {
        [Fact]
        public void JumpsHurtsAndLevelUpsHaveTheirVoice()
        {
            // Three jumps within 0.2 s on a body with two jumps: the first says Jump, the second
            // DoubleJump, and the third says nothing.
            var play = Play.Run("jump;wait 0.1;jump;wait 0.1;jump;wait 3;hurt 2;wait 0.3;hurt 30;hurt 30;wait 1;level 2;wait 0.1");
            Assert.Equal(1, play.Count("sound: Play_Patrick_Jump on"));
            Assert.Equal(1, play.Count("sound: Play_Patrick_DoubleJump on"));
            Assert.DoesNotContain(play.After("jump", 3), l => l.Contains("Jump"));
            Assert.DoesNotContain(play.After("hurt 2").Concat(play.After("wait 0.3")), l => l.Contains("Ouch"));   // under 2% of 160
            Assert.Equal(1, play.Lines.Count(l => l.Contains("sound: Play_Patrick_Ouch")));                     // never over a line still playing
            // The third 'wait 0.1' echo is the one after level 2, and exactly one Celebrate line
            // must follow it.
            Assert.Single(play.After("wait 0.1", 3), l => l.Contains("sound: Play_Patrick_Celebrate"));
        }

        [Fact]
        public void DeathPlaysTheDeathAnimationAndLine()
        {
            var play = Play.Run("wait 0.1;kill;wait 0.1");
            Assert.True(play.Has("state: PatrickBody [Body] PatrickMain -> PatrickDeath"), play.ToString());
            Assert.True(play.Has("anim: PatrickBody FullBody, Override -> die"));
            Assert.True(play.Has("sound: Play_Patrick_Ouch1 on PatrickBody"));
        }

        [Fact]
        public void SkinsSwitchTheirMeshAndTheIdleVariant()
        {
            // Skin 2 turns on MustacheMesh with idle variant 2, skin 3 logs variant 1, and going
            // back to skin 0 restores PatrickMesh; variant 0 is logged twice over the run.
            var play = Play.Run("loadout skin 2;wait 0.1;status;loadout skin 3;wait 0.1;loadout skin 0;wait 0.1;status");
            Assert.Contains("PatrickMesh off, NakedMesh off, MustacheMesh on, HungoverMesh off", play.After("status", 1).Single(l => l.Contains("model:")));
            Assert.Contains("idleVariant 2", play.After("status", 1).Single(l => l.Contains("model:")));
            Assert.True(play.Has("Patrick: mdlPatrick idle/run variant -> 2 "), play.ToString());
            Assert.True(play.Has("Patrick: mdlPatrick idle/run variant -> 1 "));
            Assert.Equal(2, play.Count("Patrick: mdlPatrick idle/run variant -> 0 "));
            Assert.Contains("PatrickMesh on, NakedMesh off, MustacheMesh off, HungoverMesh off", play.After("status", 2).Single(l => l.Contains("model:")));

            var noNaked = Play.Run("content;loadout skin 1;wait 0.1;status", (host, config) =>
            {
                string bundle = Path.Combine(host, "AssetBundles", "patrickbundle");
                // With NakedMesh renamed, that skin is skipped and the list closes up, so skin
                // index 1 now selects Kelp Mustache.
                File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("\"NakedMesh\"", "\"NoMesh\""));
            });
            Assert.True(noNaked.Has("skin mesh 'NakedMesh' missing on mdlPatrick; skipping that skin"), noNaked.ToString());
            Assert.True(noNaked.Has("skins on mdlPatrick: Default, Kelp Mustache, Goober Hangover"));
            Assert.Contains("MustacheMesh on", noNaked.After("status").Single(l => l.Contains("model:")));
        }

        [Fact]
        public void TheMenuDisplayIdlesWithItsControllerOrFallsBackToTheModel()
        {
            var bundled = Play.Run("display");
            Assert.True(bundled.Has("display: PatrickDisplay animator animPatrickDisplay playing Idle, PatrickDisplayIdle x1, hurt boxes 0, hurt box groups 0, skins 4"), bundled.ToString());

            // The fallback clone of mdlPatrick must yield the same display summary as the bundled
            // prefab: the same controller playing Idle, no hurt boxes and four skins.
            var fallback = Play.Run("display", (host, config) =>
            {
                string bundle = Path.Combine(host, "AssetBundles", "patrickbundle");
                File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("\"PatrickDisplay\"", "\"OldDisplay\""));
            });
            Assert.True(fallback.Has("'PatrickDisplay' missing from bundle; using a clone of mdlPatrick"), fallback.ToString());
            Assert.True(fallback.Has("display: PatrickDisplay animator animPatrickDisplay playing Idle, PatrickDisplayIdle x1, hurt boxes 0, hurt box groups 0, skins 4"));
        }
    }

    /// <summary>
    /// Shares the World collection with WorldTests, so these tests never run alongside them on the
    /// shared world.
    /// </summary>
    [Collection("World")]
    public class VoiceRuleTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the world is reset before every one.
        /// </summary>
        public VoiceRuleTests() { World.Reset(); World.Output = null; }

        [Fact]
        public void AVoiceLineIsRefusedWhileTheLastOneStillPlays()
        {
            var body = new GameObject("Voice");
            Assert.True(PatrickVoice.TryPlay(body, new PatrickAssets.VoiceLine("Play_A", 1f)));
            World.Run(0.5f);
            // The second argument acts as the line's length: Play_A lasts 1 s, so Play_B is
            // refused at 0.5 s, and Play_C plays at 1.02 s.
            Assert.False(PatrickVoice.TryPlay(body, new PatrickAssets.VoiceLine("Play_B", 0.1f)));
            World.Run(0.52f);
            Assert.True(PatrickVoice.TryPlay(body, new PatrickAssets.VoiceLine("Play_C", 0.1f)));
            // An empty line array and a null body are both refused without playing anything.
            Assert.False(PatrickVoice.TryPlayRandom(body, new PatrickAssets.VoiceLine[0]));
            Assert.False(PatrickVoice.TryPlay(null, new PatrickAssets.VoiceLine("Play_D", 0.1f)));
            Assert.Equal(new[] { "sound: Play_A on Voice", "sound: Play_C on Voice" }, World.Events.Where(e => e.StartsWith("sound")));
        }
    }
}
