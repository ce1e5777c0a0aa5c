/*
 * Checks the Patrick item displays and AI master as they are printed by the content command. Stock
 * display rules are fitted onto both models, each model's child locator must list the fourteen
 * anchors and five bones, and an optional fit table beside the host can override and mirror rows
 * or fail with a log line and no change. The AI drivers are checked in a fixed order, then on who
 * is near, far or behind a block. ItemFitTests calls the PatrickItemDisplayFit helpers directly on
 * small built meshes, covering per-key settings, automatic roll, bounds and scale.
 */
using System.IO;
using System.Linq;
using PatrickMod.Survivors.Patrick.Components;
using UnityEngine;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 19 and 20: item displays fitted at game load, the fit table, the AI master.</summary>
    public class ItemsAndAITests
    {
        /// <summary>
        /// The fourteen anchor names each fitted model's child locator must list. The locator check
        /// appends five bone names to these.
        /// </summary>
        private static readonly string[] Anchors = { "ItemHeadTop", "ItemFace", "ItemHeadSide", "ItemChest", "ItemBelly", "ItemBack", "ItemShoulderL",
            "ItemShoulderR", "ItemWristL", "ItemWristR", "ItemWaistL", "ItemWaistR", "ItemFootL", "ItemFootR" };

        /// <summary>
        /// The callback passed to Play.Run receives a host folder and writes the JSON into its
        /// AssetBundles folder as patrick-item-fits.json. The default script is just content.
        /// </summary>
        private static Play WithFitTable(string json, string commands = "content") => Play.Run(commands, (host, config) =>
            File.WriteAllText(Path.Combine(host, "AssetBundles", "patrick-item-fits.json"), json));

        [Fact]
        public void GameLoadFitsTheStockDisplayRulesOntoBothModels()
        {
            var play = Play.Run("content");
            foreach (var model in new[] { "mdlPatrick", "PatrickDisplay" })
            {
                // The same count and locator must appear for the body model and for the display
                // model.
                Assert.True(play.Has($"Patrick: fitted 10 item/equipment display groups on {model}; attachment distribution: "), play.ToString());
                var locator = play.With($"child locator on {model}: ").Single();
                Assert.All(Anchors.Concat(new[] { "UpperArmL", "ThighR", "CalfL", "Stomach", "Neck" }), name => Assert.Contains(name, locator));
            }
            // Takes the indented rule lines that follow the "item displays on mdlPatrick" header,
            // up to the first line that is not indented.
            var rules = play.After("content").SkipWhile(l => !l.StartsWith("item displays on mdlPatrick")).Skip(1).TakeWhile(l => l.StartsWith("  ")).ToArray();
            Assert.Equal(10, rules.Length);                                                  // the Huntress's glasses lose to the Commando's
            Assert.Contains("  CritGlasses -> ItemFace pos", rules[0]);
            Assert.Contains("  Mushroom -> ItemHeadTop", rules.Single(r => r.Contains("Mushroom")));      // prefab known only by address
            Assert.Contains("  Bear -> ItemBelly", rules.Single(r => r.Contains("Bear")));                // key known only by address
            Assert.DoesNotContain(rules, r => r.Contains("limb"));
            Assert.False(play.Has("generated per-item fits"));                              // no table beside the dll: no overrides
        }

        [Fact]
        public void AFitTableRowOverridesItsRuleAndIsMirroredForTheOtherSide()
        {
            var play = WithFitTable("{\"items\":[" +
                "{\"key\":\"CritGlasses\",\"prefab\":\"DisplayGlasses\",\"anchor\":\"ItemHeadTop\",\"position\":{\"x\":0.1,\"y\":0.2,\"z\":0.3},\"rotation\":{\"x\":10,\"y\":20,\"z\":30},\"scale\":{\"x\":2,\"y\":2,\"z\":2}}," +
                "{\"key\":\"FireRing\",\"prefab\":\"DisplayFireRing\",\"anchor\":\"ItemWristR\",\"position\":{\"x\":0.1,\"y\":0.2,\"z\":0.3},\"rotation\":{\"x\":10,\"y\":20,\"z\":30},\"scale\":{\"x\":1,\"y\":1,\"z\":1}}]}");
            // Both rows load, and each replaces the stock rule for its key.
            Assert.True(play.Has("Patrick: loaded 2 generated per-item fits"), play.ToString());
            Assert.True(play.Has("  CritGlasses -> ItemHeadTop pos (0.10, 0.20, 0.30) angles (10.00, 20.00, 30.00) scale (2.00, 2.00, 2.00)"));
            // The row was given for ItemWristR and is printed for ItemWristL. Position x is
            // negated, the y and z angles are negated, and scale is unchanged: 20 and 30 become
            // -20 and -30.
            Assert.True(play.Has("  FireRing -> ItemWristL pos (-0.10, 0.20, 0.30) angles (10.00, -20.00, -30.00) scale (1.00, 1.00, 1.00)"));
        }

        [Fact]
        public void ABrokenFitTableIsLoggedAndChangesNothing()
        {
            var play = WithFitTable("{\"items\": [ {\"key\": ");
            // The JSON is cut off mid-object, so parsing fails. The stock CritGlasses rule on
            // ItemFace remains.
            Assert.True(play.Has("Patrick: item fit table failed: "), play.ToString());
            Assert.True(play.Has("  CritGlasses -> ItemFace pos"));
            Assert.True(WithFitTable("{}").Has("Patrick: item fit table failed: "));      // no items array
        }

        [Fact]
        public void TheAIMasterPicksUpAndBellyBumpsUpCloseAndCartwheelsInFromRange()
        {
            var content = Play.Run("content");
            Assert.True(content.Has("master PatrickMonsterMaster: body PatrickBody, aim damp 0.1, max aim speed 360"));
            // Each expected entry is the text between " driver " and ", ChaseMoveTarget" on the
            // driver lines, compared in order. Only Cartwheel asks for line of sight, within 6 to
            // 20 m.
            Assert.Equal(new[] { "Use Secondary Pick Up: Secondary 0-4.5 m, ready True, line of sight False",
                "Use Primary Belly Bump: Primary 0-5 m, ready False, line of sight False", "Use Utility Cartwheel: Utility 6-20 m, ready True, line of sight True",
                "Use Special Belly Flop: Special 0-9 m, ready True, line of sight False", "Chase: None 0-Infinity m, ready False, line of sight False" },
                content.With("  driver ").Select(l => l.Split(" driver ")[1].Split(", ChaseMoveTarget")[0]));

            // Up close Pick Up goes first while it is ready (a player is not grabbed: it carries fruit), then Belly Bump.
            var close = Play.Run("spawn PatrickBody 0 0 3;wait 2");
            // PatrickBody2 is the AI Patrick spawned 3 m ahead of the player's PatrickBody.
            Assert.True(close.Has("state: PatrickBody2 [Weapon] Idle -> PickUpTarget"), close.ToString());
            Assert.True(close.Has("ai: PatrickBody2 driver -> Use Primary Belly Bump"));
            Assert.True(close.Has("state: PatrickBody2 [Weapon] Idle -> BellyBump"));
            // 2.2 x 12 = 26.4, scaled by 100 / (100 + 22) for the player's 22 armour, gives 21.64.
            Assert.True(close.Has("damage: PatrickBody -21.64 "));                           // 2.2 x 12 through 22 armour

            var far = Play.Run("spawn PatrickBody 0 0 12;wait 0.3");
            // At 12 m the target is inside the Cartwheel driver's 6 to 20 m band.
            Assert.True(far.Has("ai: PatrickBody2 driver -> Use Utility Cartwheel"), far.ToString());
            Assert.True(far.Has("state: PatrickBody2 [Body] PatrickMain -> Cartwheel"));
            // A block at z 6 stands between the two, so the Cartwheel driver's line-of-sight
            // requirement keeps it from being picked.
            var blocked = Play.Run("block 0 0 6 6 4 1;spawn PatrickBody 0 0 12;wait 0.3");
            Assert.False(blocked.Has("driver -> Use Utility Cartwheel"), blocked.ToString());
        }
    }

    /// <summary>
    /// The class shares the "World" xUnit collection, so it does not run in parallel with other
    /// classes in that collection. World's lists are static.
    /// </summary>
    [Collection("World")]
    public class ItemFitTests
    {
        /// <summary>
        /// Each test starts from an empty world and clears Output, so events are only gathered in
        /// Events.
        /// </summary>
        public ItemFitTests() { World.Reset(); World.Output = null; }

        /// <summary>
        /// Builds a root with one child per piece, placed at the given local position, with a
        /// MeshRenderer and a mesh whose bounds are centred on the piece with the given size.
        /// </summary>
        private static GameObject Item(string name, params (Vector3 at, Vector3 size)[] pieces)
        {
            var root = new GameObject(name);
            foreach (var (at, size) in pieces)
            {
                var piece = new GameObject("piece");
                piece.transform.SetParent(root.transform, false);
                piece.transform.localPosition = at;
                piece.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
                piece.AddComponent<MeshRenderer>();
            }
            return root;
        }

        [Fact]
        public void SettingsFollowTheItemKey()
        {
            Vector3 outward = Vector3.back; float width = 0.5f; Quaternion rotation = Quaternion.Euler(0f, 45f, 0f);
            // Settings changes only what the item key calls for. Unset values keep what the caller
            // passed in, and the calls below reuse the same three variables.
            PatrickItemDisplayFit.Settings("ItemFace", "CritGlasses", ref outward, ref width, ref rotation);
            Assert.Equal(0.43f, width);
            Assert.Equal(Quaternion.identity, rotation);
            PatrickItemDisplayFit.Settings("ItemWaistL", "Medkit", ref outward, ref width, ref rotation);
            // The same key gets opposite 90° turns about z on the left and right waist.
            Assert.Equal(Quaternion.Euler(0f, 0f, 90f), rotation);
            PatrickItemDisplayFit.Settings("ItemWaistR", "Medkit", ref outward, ref width, ref rotation);
            Assert.Equal(Quaternion.Euler(0f, 0f, -90f), rotation);
            PatrickItemDisplayFit.Settings("ItemWristL", "Syringe", ref outward, ref width, ref rotation);
            Assert.Equal(0.25f, width);                                                      // not a ring
            // Reset before the unknown key, so the assertion shows that every value comes back
            // untouched.
            outward = Vector3.back; width = 0.5f; rotation = Quaternion.identity;
            PatrickItemDisplayFit.Settings("ItemBack", "SomethingNew", ref outward, ref width, ref rotation);
            Assert.Equal((Vector3.back, 0.5f, Quaternion.identity), (outward, width, rotation));
        }

        [Fact]
        public void ThinItemsAreRolledToLieOnTheFace()
        {
            // The y extent of 0.2 is the thinnest side. After rolling, that axis lies along the
            // outward direction passed in.
            var thin = Item("thin", (Vector3.zero, new Vector3(1f, 0.2f, 0.5f)));
            var rolled = PatrickItemDisplayFit.AutoRotation(thin, Quaternion.identity, Vector3.forward);
            Assert.True(Vector3.Angle(rolled * Vector3.up, Vector3.forward) < 0.01f);      // its thin axis now points outward
            var even = Item("even", (Vector3.zero, new Vector3(1f, 0.5f, 0.8f)));
            // No side here is thin enough, so the rotation passed in comes back unchanged. So does
            // it for an object with no pieces.
            Assert.Equal(Quaternion.identity, PatrickItemDisplayFit.AutoRotation(even, Quaternion.identity, Vector3.forward));
            Assert.Equal(Quaternion.identity, PatrickItemDisplayFit.AutoRotation(new GameObject("empty"), Quaternion.identity, Vector3.forward));
        }

        [Fact]
        public void BoundsCoverEveryRendererAndFitScalesToTheWidth()
        {
            var item = Item("two", (new Vector3(-1f, 0f, 0f), new Vector3(1f, 1f, 1f)), (new Vector3(1f, 0.5f, 0f), new Vector3(1f, 1f, 1f)));
            item.transform.position = new Vector3(5f, 5f, 5f);
            // The box spans x from -1.5 to 1.5 and y from -0.5 to 1.0, so it is 3 by 1.5 by 1 with
            // centre y 0.25. Moving the root to (5, 5, 5) does not shift it, so the bounds are
            // taken relative to the root.
            var bounds = PatrickItemDisplayFit.BoundsOf(item);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), bounds.center);
            Assert.Equal(new Vector3(3f, 1.5f, 1f), bounds.size);

            PatrickItemDisplayFit.Fit(item, Quaternion.identity, Vector3.up, 0.75f, out var position, out var scale);
            Assert.Equal(Vector3.one * 0.25f, scale);                                        // 0.75 over its longest side, 3
            // Lifted so its lower face sinks 0.015 into the surface: 0.1875 - 0.015 - 0.25 x 0.25.
            Assert.Equal(new Vector3(0f, 0.11f, 0f), position);

            PatrickItemDisplayFit.Fit(Item("DisplayGlasses", (Vector3.zero, new Vector3(2f, 1f, 1f))), Quaternion.identity, Vector3.forward, 0.5f, out _, out var glasses);
            // 0.5 over the longest side 2 gives 0.25, and the depth is cut to 0.3 x 0.25 = 0.075.
            Assert.Equal(new Vector3(0.25f, 0.25f, 0.075f), glasses);                        // flattened along their depth
        }
    }
}
