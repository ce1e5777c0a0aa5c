/*
 * Loads materials from the asset bundle and moves them onto the game's standard shader, which
 * bundle materials built in the editor do not use.
 */
using UnityEngine;

namespace PatrickMod.Modules
{
    internal static class Materials
    {
        private static Shader hopooShader;

        internal static Shader HopooShader => hopooShader ? hopooShader : (hopooShader = Shader.Find("Hopoo Games/Deferred/Standard"));

        /// <summary>
        /// Null, with a warning, when the bundle has no such material.
        /// </summary>
        internal static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.Warning("Patrick: material '" + materialName + "' missing from the bundle");
                return null;
            }
            material.shader = HopooShader;
            return material;
        }
    }
}
