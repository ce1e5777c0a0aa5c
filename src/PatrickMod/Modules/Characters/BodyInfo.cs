/*
 * What a survivor's body is built from. A stat left null keeps the stock survivor body's value.
 */
using UnityEngine;

namespace PatrickMod.Modules.Characters
{
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float? maxHealth;
        public float? healthRegen;
        public float? armor;
        public float? moveSpeed;
        public float? jumpPower;
        public int? jumpCount;
    }

    /// <summary>
    /// A renderer of the model by its ChildLocator name, and the material it is drawn with.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }

    /// <summary>
    /// Item display rules a survivor writes by hand.
    /// </summary>
    public abstract class ItemDisplaysBase
    {
        public abstract void SetItemDisplayRules(System.Collections.Generic.List<RoR2.ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
