// Stand-in for the game Risk of Rain 2 (namespaces RoR2, RoR2.ContentManagement): content packs,
// the catalogs they fill at load, RoR2Application.onLoad, language tokens, survivors, skins and
// item display rules, written plainly from what PatrickMod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        public void Add(T[] assets) => items.AddRange(assets);
        internal void CopyTo(NamedAssetCollection<T> other) => other.items.AddRange(items);
        public int Count => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            src.bodyPrefabs.CopyTo(dest.bodyPrefabs); src.masterPrefabs.CopyTo(dest.masterPrefabs);
            src.projectilePrefabs.CopyTo(dest.projectilePrefabs); src.networkedObjectPrefabs.CopyTo(dest.networkedObjectPrefabs);
            src.survivorDefs.CopyTo(dest.survivorDefs); src.unlockableDefs.CopyTo(dest.unlockableDefs);
            src.skillDefs.CopyTo(dest.skillDefs); src.skillFamilies.CopyTo(dest.skillFamilies);
            src.entityStateTypes.CopyTo(dest.entityStateTypes); src.buffDefs.CopyTo(dest.buffDefs);
            src.effectDefs.CopyTo(dest.effectDefs); src.networkSoundEventDefs.CopyTo(dest.networkSoundEventDefs);
        }
    }

    /// <summary>
    /// ReportProgress does nothing in these three args classes; in the game, providers use it to
    /// report load progress.
    /// </summary>
    public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
    public class GetContentPackAsyncArgs { public readonly ContentPack output = new ContentPack(); public void ReportProgress(float progress) { } }
    public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        private static readonly List<ContentPack> loaded = new List<ContentPack>();
        public static IEnumerable<ContentPack> allLoadedContentPacks => loaded;

        /// <summary>The game's load: the stock content and every provider's pack go into the catalogs, then onLoad fires.</summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack> { StockContent.Pack() };
            // Each provider's coroutines are drained synchronously, one provider after another. In
            // the game, the content load runs asynchronously across frames.
            foreach (var provider in providers)
            {
                Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs();
                Drain(provider.GenerateContentPackAsync(args));
                args.output.identifier = provider.identifier;
                packs.Add(args.output);
                Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            foreach (var pack in packs)
            {
                loaded.Add(pack);
                BodyCatalog.bodies.AddRange(pack.bodyPrefabs);
                MasterCatalog.masters.AddRange(pack.masterPrefabs);
                SurvivorCatalog.survivors.AddRange(pack.survivorDefs);
                foreach (var buff in pack.buffDefs) { buff.buffIndex = BuffCatalog.buffs.Count; BuffCatalog.buffs.Add(buff); }
                foreach (var def in pack.networkSoundEventDefs) NetworkSoundEventCatalog.Add(def);
            }
            RoR2Application.Loaded();
        }

        private static void Drain(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                if (stack.Peek().Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }
}

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;
        public static bool loadFinished { get; private set; }
        internal static void Loaded() { loadFinished = true; onLoad?.Invoke(); }
    }

    public static class BodyCatalog
    {
        internal static readonly List<GameObject> bodies = new List<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => bodies;
        public static GameObject FindBodyPrefab(string name) => bodies.FirstOrDefault(b => b.name == name);
    }

    public static class MasterCatalog
    {
        internal static readonly List<GameObject> masters = new List<GameObject>();
        public static IEnumerable<GameObject> allMasters => masters;
    }

    public static class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivors;
    }

    public static class BuffCatalog
    {
        internal static readonly List<BuffDef> buffs = new List<BuffDef>();
        public static IEnumerable<BuffDef> buffDefs => buffs;
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => StockContent.Load(path) as T;
    }

    public class UnlockableDef : ScriptableObject { public string cachedName, nameToken; }
    public class ItemDef : ScriptableObject { }
    public class EquipmentDef : ScriptableObject { }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct MeshReplacement { }
        [Serializable] public struct ProjectileGhostReplacement { }
        [Serializable] public struct MinionSkinReplacement { }
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0];
        public UnlockableDef unlockableDef;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public SkinDefParams skinDefParams;

        /// <summary>Applies this skin to a model made from rootObject: objects found by their path under the root.</summary>
        public void Apply(GameObject modelObject)
        {
            // This stub sets only object activations and each renderer's material. It applies
            // neither baseSkins nor skinDefParams, nor any mesh replacements, unlike the game.
            foreach (var activation in gameObjectActivations)
            {
                var target = Resolve(activation.gameObject ? activation.gameObject.transform : null, modelObject);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
            var model = modelObject.GetComponent<CharacterModel>();
            if (!model) return;
            var infos = model.baseRendererInfos;
            foreach (var info in rendererInfos)
            {
                var renderer = Resolve(info.renderer ? info.renderer.transform : null, modelObject);
                var r = renderer ? renderer.GetComponent<Renderer>() : null;
                if (r && info.defaultMaterial) r.sharedMaterial = info.defaultMaterial;
            }
            model.baseRendererInfos = infos;
        }

        private Transform Resolve(Transform inRoot, GameObject modelObject)
        {
            if (!inRoot || !rootObject) return null;
            var path = new List<string>();
            for (var t = inRoot; t && t != rootObject.transform; t = t.parent) path.Insert(0, t.name);
            return path.Count == 0 ? modelObject.transform : modelObject.transform.Find(string.Join("/", path));
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        private void Start()
        {
            var model = GetComponent<CharacterModel>();
            var body = model ? model.body : null;
            ApplySkin(body ? (int)body.skinIndex : 0);
        }
        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
            World.Print($"skin: {name} -> {skins[skinIndex].name}");
        }
    }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }
    [Flags] public enum LimbFlags { None = 0, Head = 1, RightArm = 2, LeftArm = 4, RightCalf = 8, LeftCalf = 16 }

    [Serializable]
    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public AssetReferenceGameObject followerPrefabAddress;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
        public LimbFlags limbMask;
    }

    [Serializable] public struct DisplayRuleGroup { public ItemDisplayRule[] rules; }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public AssetReference keyAssetAddress;
            public DisplayRuleGroup displayRuleGroup;
        }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        public bool runtimeValuesGenerated { get; private set; }

        /// <summary>Resolves rule prefabs still known only by address.</summary>
        public IEnumerator GenerateRuntimeValuesAsync()
        {
            for (int g = 0; g < keyAssetRuleGroups.Length; g++)
            {
                var rules = keyAssetRuleGroups[g].displayRuleGroup.rules ?? new ItemDisplayRule[0];
                for (int r = 0; r < rules.Length; r++)
                    if (!rules[r].followerPrefab && rules[r].followerPrefabAddress != null && rules[r].followerPrefabAddress.RuntimeKeyIsValid())
                    {
                        var load = Addressables.LoadAssetAsync<GameObject>(rules[r].followerPrefabAddress.RuntimeKey);
                        yield return load;
                        rules[r].followerPrefab = load.Result;
                    }
            }
            runtimeValuesGenerated = true;
        }
    }
}
