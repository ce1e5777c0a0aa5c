using RoR2;
using UnityEngine;
using PatrickMod.Modules;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickBuffs
    {
        public static BuffDef cartwheelArmor;
        public static BuffDef carryingEnemy;

        public static void Init(AssetBundle assetBundle)
        {
            cartwheelArmor = Content.CreateAndAddBuff(
                "PatrickCartwheelArmor",
                LoadIcon(assetBundle, "texBuffCartwheelArmor", "BuffDefs/ArmorBoost"),
                new Color(1f, 0.55f, 0.75f),
                isDebuff: false,
                canStack: false);

            carryingEnemy = Content.CreateAndAddBuff(
                "PatrickCarryingEnemy",
                LoadIcon(assetBundle, "texBuffCarrying", "BuffDefs/Slow50"),
                new Color(1f, 0.55f, 0.75f),
                isDebuff: false,
                canStack: false);
        }

        private static Sprite LoadIcon(AssetBundle assetBundle, string bundleName, string vanillaBuffPath)
        {
            Sprite icon = assetBundle ? assetBundle.LoadAsset<Sprite>(bundleName) : null;
            if (icon)
                return icon;

            BuffDef vanilla = LegacyResourcesAPI.Load<BuffDef>(vanillaBuffPath);
            return vanilla ? vanilla.iconSprite : null;
        }
    }
}
