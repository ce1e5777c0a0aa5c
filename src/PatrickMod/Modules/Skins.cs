/*
 * Makes skin defs for a model.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Modules
{
    internal static class Skins
    {
        /// <summary>
        /// A skin named by its token, for the given model root, with the given renderer infos.
        /// </summary>
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.baseSkins = new SkinDef[0];
            skinDef.rendererInfos = new CharacterModel.RendererInfo[defaultRendererInfos.Length];
            defaultRendererInfos.CopyTo(skinDef.rendererInfos, 0);
            return skinDef;
        }
    }
}
