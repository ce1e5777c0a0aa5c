/*
 * Registers two buffs, for cartwheel armor and for carrying an enemy, in the same pink colour.
 * Each icon comes from the bundle when available, or else from a stock buff. Init must run before
 * either field is read.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickBuffs
    {
        public static BuffDef cartwheelArmor;
        public static BuffDef carryingEnemy;

        public static void Init(AssetBundle assetBundle)
        {
            cartwheelArmor = Modules.Content.CreateAndAddBuff("PatrickCartwheelArmor",
                LoadIcon(assetBundle, "texBuffCartwheelArmor", "BuffDefs/ArmorBoost"),
                new Color(1f, 0.55f, 0.75f),
                false, false);
            carryingEnemy = Modules.Content.CreateAndAddBuff("PatrickCarryingEnemy",
                LoadIcon(assetBundle, "texBuffCarrying", "BuffDefs/Slow50"),
                new Color(1f, 0.55f, 0.75f),
                false, false);
        }

        /// <summary>
        /// Bundle sprite first, then the named stock buff's icon. A null bundle goes straight to
        /// the fallback, and the result is null when both are missing.
        /// </summary>
        private static Sprite LoadIcon(AssetBundle assetBundle, string bundleName, string vanillaBuffPath)
        {
            Sprite icon = assetBundle ? assetBundle.LoadAsset<Sprite>(bundleName) : null;
            if (icon)
                return icon;
            BuffDef vanilla = LegacyResourcesAPI.Load<BuffDef>(vanillaBuffPath);
            if (!vanilla)
                return null;
            return vanilla.iconSprite;
        }
    }
}
