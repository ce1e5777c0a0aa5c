/*
 * Looks up per-item display placements in a JSON table and overwrites the caller's anchor and
 * transform values. The table is loaded on the first Apply call, from patrick-item-fits.json in
 * the AssetBundles folder beside the plugin, into a dictionary keyed by key and prefab. Every
 * later call is a lookup only.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components {
    public static class PatrickGeneratedItemFits {
        [System.Serializable] class Row {
            public string key;
            public string prefab;
            public string anchor;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;
        }
        [System.Serializable] class Table {
            public Row[] items;
        }
        static Dictionary<string, Row> fits;
        public static bool Apply(string key, string prefab, ref string anchor, ref Vector3 position, ref Vector3 rotation, ref Vector3 scale) {
            // The dictionary is created before loading is tried, so a missing file or a failed
            // parse is not retried. From then on, Apply returns false for every key.
            if (fits == null) {
                fits = new Dictionary<string, Row>();
                var path = Path.Combine(Path.GetDirectoryName(PatrickPlugin.instance.Info.Location), "AssetBundles", "patrick-item-fits.json");
                if (File.Exists(path)) {
                    try {
                        foreach (var entry in JsonUtility.FromJson<Table>(File.ReadAllText(path)).items) {
                            // A later row with the same key and prefab overwrites an earlier one.
                            // A missing items array throws inside the try and is logged as an
                            // error.
                            fits[entry.key + "|" + entry.prefab] = entry;
                        }
                        Log.Info("Patrick: loaded " + fits.Count + " generated per-item fits");
                    } catch (System.Exception fitException) {
                        Log.Error("Patrick: item fit table failed: " + fitException.Message);
                    }
                }
            }
            if (!fits.TryGetValue(key + "|" + prefab, out var row)) {
                return false;
            }
            var fitAnchor = row.anchor;
            // True when both anchors end in L or R and share the same base name. The caller's side
            // is then kept.
            bool sideChanged = (anchor.EndsWith("L") || anchor.EndsWith("R")) && (fitAnchor.EndsWith("L") || fitAnchor.EndsWith("R")) &&
                anchor.Substring(0, anchor.Length - 1) == fitAnchor.Substring(0, fitAnchor.Length - 1);
            anchor = sideChanged ? anchor : fitAnchor;
            position = row.position;
            rotation = row.rotation;
            scale = row.scale;
            // Mirrors the fit when only the side differs. For example, if the caller passes HandR
            // and the row has HandL, the anchor stays HandR and position x, rotation y and
            // rotation z are negated. Identical anchors are not mirrored.
            if (sideChanged && anchor != fitAnchor) {
                position.x = -position.x;
                rotation.y = -rotation.y;
                rotation.z = -rotation.z;
            }
            return true;
        }
    }
}
