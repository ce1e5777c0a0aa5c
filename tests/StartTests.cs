/*
 * Starts the host and checks what loading the plug-in produces: the registered survivor and its
 * content, and skipped registration when the asset bundle or its model is missing. It also checks
 * the config file written on first load, its migration from an earlier balance revision, and
 * language tokens filled from config values. The missing-asset cases edit a private copy of the
 * host folder through the prepare callback, so the build output shared by other tests is not
 * changed.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 1 to 3: the start, the config file and the language tokens.</summary>
    public class StartTests
    {
        [Fact]
        public void LoadingRegistersPatrickWithTheGame()
        {
            var play = Play.Run("content");
            Assert.True(play.Has("Patrick: registered survivor PatrickBody"), play.ToString());
            // After collects only the lines printed for the content command, so the checks below
            // cannot match log lines written while loading.
            var content = string.Join("\n", play.After("content"));
            Assert.Contains("survivor PatrickBody: \"Patrick\", \"The Pink Powerhouse\", display PatrickDisplay", content);
            Assert.Contains("body PatrickBody: flags ImmuneToExecutes; state machines Body, Weapon, Weapon2; death state PatrickDeath; landing sound Play_Patrick_Land; "
                + "hitbox groups BellyGroup, MachoBellyGroup, CartwheelGroup, MachoCartwheelGroup; CartwheelShield off; armor 22, max health 160, regen 2.5, move speed 7, jumps 2", content);
            Assert.Contains("loadout Primary: PatrickBellyBump, PatrickMachoBellyBump", content);
            Assert.Contains("loadout Fruit: PatrickWatermelon, PatrickFreezyFruit", content);
            Assert.Contains("skins on mdlPatrick: Default, Naked Pat, Kelp Mustache, Goober Hangover", content);
            Assert.Contains("buffs: PatrickCartwheelArmor, PatrickCarryingEnemy", content);
            Assert.Contains("entity states (17)", content);
            Assert.Contains("master PatrickMonsterMaster: body PatrickBody", content);
            Assert.Contains("projectiles: PatrickFruitProjectile, PatrickFreezyFruitProjectile", content);
            Assert.Contains("networked objects: PatrickWatermelonHealOrb", content);
        }

        [Fact]
        public void AMissingBundleOrModelSkipsRegistrationAndTheGameGoesOn()
        {
            // Deleting the bundle must leave the host running: it logs the missing file, registers
            // nothing and reports PatrickBody as unregistered.
            var noBundle = Play.Run("content", (host, config) => File.Delete(Path.Combine(host, "AssetBundles", "patrickbundle")));
            Assert.True(noBundle.Has("asset bundle 'patrickbundle' not found next to the dll"), noBundle.ToString());
            Assert.False(noBundle.Has("registered survivor"));
            Assert.True(noBundle.Has("PatrickBody is not registered"));
            Assert.DoesNotContain(noBundle.After("content"), l => l.StartsWith("survivor"));

            var noModel = Play.Run("content", (host, config) =>
            {
                string bundle = Path.Combine(host, "AssetBundles", "patrickbundle");
                // The bundle is read as text here, so renaming the quoted prefab name hides
                // mdlPatrick while the bundle itself is still found.
                File.WriteAllText(bundle, File.ReadAllText(bundle).Replace("\"mdlPatrick\"", "\"mdlSomeoneElse\""));
            });
            Assert.True(noModel.Has("has no prefab 'mdlPatrick'. Patrick will NOT be registered"), noModel.ToString());
            Assert.False(noModel.Has("registered survivor"));
        }

        [Fact]
        public void FirstLoadWritesTheDefaultsAndOldDefaultsMigrate()
        {
            var fresh = Play.Run("");
            var text = fresh.ConfigText;
            // Counts setting lines only, since lines starting with # are comments and section
            // headers have no ' = '; 27 entries are expected.
            Assert.Equal(27, text.Split('\n').Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.Contains("Macho Headbutt Flop Damage = 6.5", text);
            Assert.Contains("Balance Revision = 2", text);

            var migrated = Play.Run("status", (host, config) => File.WriteAllText(Path.Combine(config, PatrickPlugin.MODUID + ".cfg"),
                "[Patrick]\nMax Health = 200\nMacho Belly Bump Damage = 4\nHammer Throw Damage = 10\nMacho Headbutt Flop Damage = 9\nMacho Cartwheel Damage = 4.01\nBalance Revision = 0\n"));
            text = migrated.ConfigText;
            Assert.Contains("Macho Belly Bump Damage = 3.2", text);
            // The trailing newline makes this match exactly 9, not a longer number that starts
            // with 9.
            Assert.Contains("Hammer Throw Damage = 9\n", text);
            Assert.Contains("Macho Headbutt Flop Damage = 6.5", text);
            Assert.Contains("Macho Cartwheel Damage = 4.01", text);
            Assert.Contains("Balance Revision = 2", text);
            Assert.Contains("hp 200/200", migrated.After("status").First());
        }

        [Fact]
        public void DescriptionsCarryTheConfiguredNumbers()
        {
            var play = Play.Run("token LLAMA_PATRICK_NAME;token LLAMA_PATRICK_PRIMARY_BELLYBUMP_DESCRIPTION;token LLAMA_PATRICK_KEYWORD_GRAB;token LLAMA_PATRICK_SECONDARY_PICKUP_DESCRIPTION");
            Assert.True(play.Has("LLAMA_PATRICK_NAME = Patrick"), play.ToString());
            // 220% comes from the default Belly Bump Damage of 2.2; the second run writes 3 and
            // expects 300%.
            Assert.Contains("220% damage", play.With("PRIMARY_BELLYBUMP_DESCRIPTION =").Single());
            Assert.Contains("5.5m", play.With("KEYWORD_GRAB =").Single());
            Assert.Contains("Fruit deals <style=cIsDamage>700%</style>", play.With("SECONDARY_PICKUP_DESCRIPTION =").Single());

            var changed = Play.Run("token LLAMA_PATRICK_PRIMARY_BELLYBUMP_DESCRIPTION", (host, config) =>
                File.WriteAllText(Path.Combine(config, PatrickPlugin.MODUID + ".cfg"), "[Patrick]\nBelly Bump Damage = 3\n"));
            Assert.Contains("300% damage", changed.With("PRIMARY_BELLYBUMP_DESCRIPTION =").Single());
        }
    }
}
