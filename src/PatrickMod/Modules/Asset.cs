/*
 * Loads the mod's asset bundle from the AssetBundles folder beside the plug-in dll, and makes
 * effects, projectiles and ghosts from bundle assets and stock prefabs.
 */
using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace PatrickMod.Modules
{
    internal static class Asset
    {
        /// <summary>
        /// A bundle can be loaded only once per session, so each is kept by name.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// Reads &lt;plug-in folder&gt;/AssetBundles/&lt;name&gt;; null when the file is absent.
        /// </summary>
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            if (loadedBundles.TryGetValue(bundleName, out AssetBundle loaded))
                return loaded;
            string path = Path.Combine(Path.GetDirectoryName(PatrickPlugin.instance.Info.Location), "AssetBundles", bundleName);
            if (!File.Exists(path))
                return null;
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            loadedBundles[bundleName] = bundle;
            return bundle;
        }

        internal static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        /// <summary>
        /// A bundle prefab made into an effect: it gets an EffectComponent and a DestroyOnTimer when
        /// it lacks them, and its effect def is registered.
        /// </summary>
        internal static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform = false)
        {
            GameObject effect = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!effect)
            {
                Log.Warning("Patrick: effect '" + resourceName + "' missing from the bundle");
                return null;
            }
            ConvertAllRenderersToHopooShader(effect);
            EffectComponent component = effect.GetComponent<EffectComponent>() ?? effect.AddComponent<EffectComponent>();
            component.parentToReferencedTransform = parentToTransform;
            if (!effect.GetComponent<DestroyOnTimer>())
                effect.AddComponent<DestroyOnTimer>().duration = 12f;
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        internal static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            foreach (Renderer renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material)
                        material.shader = Materials.HopooShader;
                }
            }
        }

        /// <summary>
        /// A networked copy of a stock projectile under a new name.
        /// </summary>
        internal static GameObject CloneProjectilePrefab(string prefabName, string newPrefabName)
        {
            return PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + prefabName), newPrefabName, true);
        }

        /// <summary>
        /// A bundle prefab made into a projectile ghost; null, with a warning, when the bundle lacks
        /// it.
        /// </summary>
        internal static GameObject CreateProjectileGhostPrefab(AssetBundle assetBundle, string ghostName)
        {
            GameObject ghost = assetBundle ? assetBundle.LoadAsset<GameObject>(ghostName) : null;
            if (!ghost)
            {
                Log.Warning("Patrick: projectile ghost '" + ghostName + "' missing from the bundle");
                return null;
            }
            if (!ghost.GetComponent<ProjectileGhostController>())
                ghost.AddComponent<ProjectileGhostController>();
            ConvertAllRenderersToHopooShader(ghost);
            return ghost;
        }
    }
}
