/*
 * Builds an item display rule set for a character model by borrowing the parented-prefab display
 * rules of other bodies in the catalog and refitting each one onto a fixed set of anchor
 * transforms on this model's skeleton. It runs as a coroutine. First it creates or repositions the
 * anchor transforms and merges them into the model's ChildLocator, along with some alias bone
 * names. Then it walks the other bodies' rule groups, loading any key assets and follower prefabs
 * that are referenced by Addressables address, and yields while a load is pending. Each kept rule
 * is retargeted to an anchor chosen by PatrickItemAnchorRules, rotated and sized through
 * PatrickItemDisplayFit, and possibly overridden by PatrickGeneratedItemFits before the groups
 * replace the model's rule set.
 */
using RoR2;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace PatrickMod.Survivors.Patrick.Components
{
    public static class PatrickAttachmentDisplays
    {
        /// <summary>
        /// One attachment point: the ChildLocator name it is registered under, the skeleton bone it
        /// is parented to, its position in model space, the direction items extend from it, and a
        /// size passed to the fit as its window.
        /// </summary>
        private struct Anchor
        {
            public string name, bone;
            public Vector3 position, outward;
            public float size;
            public Anchor(string n, string b, Vector3 p, Vector3 o, float s) { name = n; bone = b; position = p; outward = o; size = s; }
        }

        /// <summary>
        /// Positions are in the model root's local space and are converted with TransformPoint in
        /// Build, so they hold regardless of the bone's own transform. These names must cover every
        /// name PatrickItemAnchorRules.Select can return, because Pick uses First.
        /// </summary>
        private static readonly Anchor[] Anchors =
        {
            new Anchor("ItemHeadTop", "Head", new Vector3(-0.1235082f, 2.1381552f, -0.1656328f), Vector3.up, 0.5f),
            new Anchor("ItemFace", "Head", new Vector3(-0.0882418f, 1.6155175f, 0.05883f), Vector3.forward, 0.45f),
            new Anchor("ItemHeadSide", "Head", new Vector3(0.0333654f, 1.840593f, -0.1557108f), Vector3.right, 0.35f),
            new Anchor("ItemChest", "Chest", new Vector3(-0.0240702f, 0.9831852f, 0.1460761f), Vector3.forward, 0.45f),
            new Anchor("ItemBelly", "Belly", new Vector3(0.0193954f, 0.6417125f, 0.2435167f), Vector3.forward, 0.4f),
            new Anchor("ItemBack", "Spine", new Vector3(-0.0754709f, 0.8395343f, -0.4722157f), Vector3.back, 0.8f),
            new Anchor("ItemShoulderL", "Shoulder.L", new Vector3(-0.4472559f, 0.8750187f, -0.1148363f), Vector3.up, 0.45f),
            new Anchor("ItemShoulderR", "Shoulder.R", new Vector3(0.2926974f, 1.0629671f, -0.189383f), Vector3.up, 0.45f),
            new Anchor("ItemWristL", "Hand.L", new Vector3(-0.8384997f, 1.2831289f, -0.3502059f), Vector3.back, 0.28f),
            new Anchor("ItemWristR", "Hand.R", new Vector3(0.811226f, 1.2754202f, -0.2883851f), Vector3.back, 0.28f),
            new Anchor("ItemWaistL", "Pelvis", new Vector3(-0.4085241f, 0.2674523f, 0.1425257f), Vector3.left, 0.4f),
            new Anchor("ItemWaistR", "Pelvis", new Vector3(0.4747536f, 0.3417487f, -0.017928f), Vector3.right, 0.4f),
            new Anchor("ItemFootL", "Foot.L", new Vector3(-0.2775294f, 0.4168245f, 0.2394419f), Vector3.down, 0.32f),
            new Anchor("ItemFootR", "Foot.R", new Vector3(0.4784044f, 0.4929724f, 0.1607284f), Vector3.down, 0.32f)
        };

        /// <summary>
        /// Must run as a coroutine because it yields on pending Addressables loads and on runtime
        /// value generation; a null model ends it at once.
        /// </summary>
        public static IEnumerator Build(CharacterModel model)
        {
            if (!model) yield break;
            // An empty rule set is created when none exists, so the final assignment of groups
            // always has a target.
            if (!model.itemDisplayRuleSet)
                model.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ChildLocator locator = model.GetComponent<ChildLocator>();
            if (!locator) { Log.Error("Patrick: model has no attachment ChildLocator: " + model.name); yield break; }
            // The locator's pairs are edited as a list so entries can be replaced or appended, and
            // the array is written back only after all anchors and aliases are in.
            List<ChildLocator.NameTransformPair> pairs = locator.transformPairs.ToList();
            // Inactive children are included, so bones under disabled objects can still be found.
            Transform[] skeleton = model.GetComponentsInChildren<Transform>(true);
            foreach (Anchor anchor in Anchors)
            {
                // Bones are matched by exact name, and the first match wins when names repeat.
                Transform bone = skeleton.FirstOrDefault(t => t.name == anchor.bone);
                if (!bone) { Log.Error("Patrick: missing attachment bone " + anchor.bone); continue; }
                // When no entry has this name, FirstOrDefault yields a default pair whose
                // transform is null, so a new GameObject is created instead.
                Transform target = pairs.FirstOrDefault(p => p.name == anchor.name).transform;
                if (!target) target = new GameObject(anchor.name).transform;
                // The anchor is parented first and its world position and rotation are set
                // afterwards, so any earlier placement of a reused anchor is overwritten and every
                // anchor is aligned with the model root.
                target.SetParent(bone, false);
                target.position = model.transform.TransformPoint(anchor.position);
                target.rotation = model.transform.rotation;
                Vector3 bs = bone.lossyScale, ms = model.transform.lossyScale;
                // Dividing the model scale by the bone scale gives the anchor the model root's
                // world scale, so fitted items do not pick up bone scaling. For example, a bone
                // lossy scale of 2 with a model scale of 1 gives a local scale of 0.5.
                target.localScale = new Vector3(ms.x / bs.x, ms.y / bs.y, ms.z / bs.z);
                // An existing pair with the same name is replaced in place rather than duplicated.
                int existing = pairs.FindIndex(p => p.name == anchor.name);
                ChildLocator.NameTransformPair pair = new ChildLocator.NameTransformPair { name = anchor.name, transform = target };
                if (existing >= 0) pairs[existing] = pair; else pairs.Add(pair);
            }
            // Registers extra locator names that point at this skeleton's bones, so lookups by
            // these names resolve; for example, ThighL resolves to the bone Thigh.L.
            foreach (string[] alias in new[]
            {
                new[] { "UpperArmL", "UpperArm.L" }, new[] { "UpperArmR", "UpperArm.R" },
                new[] { "LowerArmL", "Forearm.L" }, new[] { "LowerArmR", "Forearm.R" },
                new[] { "FootL", "Foot.L" }, new[] { "FootR", "Foot.R" },
                new[] { "ThighL", "Thigh.L" }, new[] { "ThighR", "Thigh.R" },
                new[] { "CalfL", "Shin.L" }, new[] { "CalfR", "Shin.R" },
                new[] { "Pelvis", "Pelvis" }, new[] { "Stomach", "Belly" }, new[] { "Neck", "Neck" }
            })
            {
                // An existing entry with the alias name is kept, and an alias whose bone is
                // missing is skipped.
                if (pairs.Any(pair => pair.name == alias[0])) continue;
                Transform source = skeleton.FirstOrDefault(t => t.name == alias[1]);
                if (source) pairs.Add(new ChildLocator.NameTransformPair { name = alias[0], transform = source });
            }
            locator.transformPairs = pairs.ToArray();
            // Keyed by key asset, so each item or equipment gets exactly one group, however many
            // bodies supply one.
            Dictionary<Object, ItemDisplayRuleSet.KeyAssetRuleGroup> groups = new Dictionary<Object, ItemDisplayRuleSet.KeyAssetRuleGroup>();
            // Prefer the vanilla survivor display tables; the first table to provide a key asset wins.
            IEnumerable<GameObject> sources = BodyCatalog.allBodyPrefabs.OrderBy(b =>
                b.name == "CommandoBody" ? 0 :
                b.name == "HuntressBody" ? 1 :
                b.name == "LoaderBody" ? 2 : 3);
            foreach (GameObject bodyPrefab in sources)
            {
                CharacterModel source = bodyPrefab.GetComponentInChildren<CharacterModel>(true);
                // Skips bodies with no model or no rule set, and skips this model's own body, so
                // its rules are never copied from itself.
                if (!source || source == model || bodyPrefab.name == "PatrickBody" || !source.itemDisplayRuleSet) continue;
                ChildLocator sourceLocator = source.GetComponent<ChildLocator>();
                foreach (ItemDisplayRuleSet.KeyAssetRuleGroup sourceGroup in source.itemDisplayRuleSet.keyAssetRuleGroups)
                {
                    ItemDisplayRuleSet.KeyAssetRuleGroup group = sourceGroup;
                    // A key asset known only by address is loaded here; the coroutine yields only
                    // if the load has not already completed.
                    if (!group.keyAsset && group.keyAssetAddress != null && group.keyAssetAddress.RuntimeKeyIsValid())
                    {
                        AsyncOperationHandle<ScriptableObject> keyLoad = Addressables.LoadAssetAsync<ScriptableObject>(group.keyAssetAddress.RuntimeKey);
                        if (!keyLoad.IsDone) yield return keyLoad;
                        group.keyAsset = keyLoad.Result;
                    }
                    // Skips groups whose key asset could not be resolved, groups whose key asset
                    // was already claimed by an earlier body in the ordering, and groups without
                    // rules.
                    if (!group.keyAsset || groups.ContainsKey(group.keyAsset) || group.displayRuleGroup.rules == null) continue;
                    List<ItemDisplayRule> rules = new List<ItemDisplayRule>();
                    foreach (ItemDisplayRule original in group.displayRuleGroup.rules)
                    {
                        // Only parented-prefab rules are carried over; all other rule types are
                        // dropped.
                        if (original.ruleType != ItemDisplayRuleType.ParentedPrefab) continue;
                        ItemDisplayRule resolved = original;
                        if (!resolved.followerPrefab && resolved.followerPrefabAddress != null && resolved.followerPrefabAddress.RuntimeKeyIsValid())
                        {
                            AsyncOperationHandle<GameObject> prefabLoad = Addressables.LoadAssetAsync<GameObject>(resolved.followerPrefabAddress.RuntimeKey);
                            if (!prefabLoad.IsDone) yield return prefabLoad;
                            resolved.followerPrefab = prefabLoad.Result;
                        }
                        // Rules whose follower prefab could not be loaded are dropped.
                        if (!resolved.followerPrefab) continue;
                        Anchor anchor = Pick(group.keyAsset.name, original.childName);
                        if (!locator.FindChild(anchor.name)) continue; // model not mapped for this anchor; skip cleanly
                        ItemDisplayRule mapped = resolved;
                        mapped.followerPrefabAddress = null; // consumed: we fit it now, generation must not undo the fit
                        // Expresses the item's rotation in the source model root's space by
                        // composing the source bone's rotation with the authored angles. Because
                        // the anchors are aligned with this model's root, the item keeps its
                        // facing. Without a source locator or bone, only the authored angles are
                        // used.
                        Quaternion rotation = Quaternion.Euler(original.localAngles);
                        Transform sourceBone = sourceLocator ? sourceLocator.FindChild(original.childName) : null;
                        if (sourceBone) rotation = Quaternion.Inverse(source.transform.rotation) * sourceBone.rotation * rotation;
                        Vector3 direction = anchor.outward;
                        float window = anchor.size;
                        // The order matters: AutoRotation adjusts the rotation first, then
                        // Settings may change the direction, window and rotation for this anchor
                        // and key asset, and Fit computes the position and scale from the results.
                        rotation = PatrickItemDisplayFit.AutoRotation(resolved.followerPrefab, rotation, direction);
                        PatrickItemDisplayFit.Settings(anchor.name, group.keyAsset.name, ref direction, ref window, ref rotation);
                        PatrickItemDisplayFit.Fit(resolved.followerPrefab, rotation, direction, window, out Vector3 fittedPosition, out Vector3 fittedScale);
                        // An empty mesh has no measurable bounds, so it keeps the authored
                        // source scale instead of a fitted one.
                        if (PatrickItemDisplayFit.BoundsOf(resolved.followerPrefab).size.sqrMagnitude < 0.000001f)
                        {
                            fittedScale = original.localScale;
                            // The item is placed 0.015 units out along the anchor direction.
                            fittedPosition = direction * 0.015f;
                        }
                        mapped.childName = anchor.name;
                        mapped.localScale = fittedScale;
                        mapped.localAngles = rotation.eulerAngles;
                        mapped.localPos = fittedPosition;
                        // The final values are staged in locals, so a returned child name that is
                        // missing on this model discards the position, rotation and scale from
                        // Apply together with it.
                        string finalChild = mapped.childName;
                        Vector3 finalPosition = mapped.localPos;
                        Vector3 finalRotation = mapped.localAngles;
                        Vector3 finalScale = mapped.localScale;
                        PatrickGeneratedItemFits.Apply(group.keyAsset.name, resolved.followerPrefab.name, ref finalChild, ref finalPosition, ref finalRotation, ref finalScale);
                        // Generated finals are only applied on anchors present in this model.
                        if (locator.FindChild(finalChild))
                        {
                            mapped.childName = finalChild;
                            mapped.localPos = finalPosition;
                            mapped.localAngles = finalRotation;
                            mapped.localScale = finalScale;
                        }
                        rules.Add(mapped);
                    }
                    // Groups with no surviving rules are not stored, which leaves their key asset
                    // open to later bodies in the ordering.
                    if (rules.Count > 0)
                        groups[group.keyAsset] = new ItemDisplayRuleSet.KeyAssetRuleGroup { keyAsset = group.keyAsset, displayRuleGroup = new DisplayRuleGroup { rules = rules.ToArray() } };
                }
            }
            // Returning here also skips runtime value generation.
            if (groups.Count == 0) { Log.Error("Patrick: no item display groups resolved; leaving the existing rule set intact."); yield break; }
            // Replaces, rather than merges with, any groups the rule set already held.
            model.itemDisplayRuleSet.keyAssetRuleGroups = groups.Values.ToArray();
            yield return model.itemDisplayRuleSet.GenerateRuntimeValuesAsync();
            // Counts rules per final child name, producing log entries such as ItemHeadTop=12.
            IEnumerable<string> distribution = groups.Values
                .SelectMany(g => g.displayRuleGroup.rules)
                .GroupBy(r => r.childName)
                .Select(g => g.Key + "=" + g.Count());
            Log.Info("Patrick: fitted " + groups.Count + " item/equipment display groups on " + model.name
                + "; attachment distribution: " + string.Join(", ", distribution));
        }

        /// <summary>
        /// Maps a key asset name and a source child name to an anchor through
        /// PatrickItemAnchorRules; First throws InvalidOperationException when the returned name
        /// matches no entry in Anchors.
        /// </summary>
        private static Anchor Pick(string key, string child)
        {
            string name = PatrickItemAnchorRules.Select(key, child);
            return Anchors.First(a => a.name == name);
        }
    }
}
