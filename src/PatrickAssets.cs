/*
 * Builds and registers the character's shared assets once at load. Init stores the asset bundle,
 * registers networked sound events, builds effects and projectiles, then loads the held-fruit and
 * lock-on-hand visuals. Each effect comes from the bundle when it contains the named asset.
 * Otherwise it comes from a stock game prefab loaded by resource path or Addressables key, and it
 * stays null when neither exists. The heal orb is a cloned stock heal pack, retuned and
 * recoloured, and the fruit projectile is a cloned grenade whose explosion is replaced by custom
 * impact and homing components. Every static field is null until Init has run.
 */
using KinematicCharacterController;
using RoR2;
using RoR2.Audio;
using R2API;
using UnityEngine;
using PatrickMod.Survivors.Patrick.Components;
using System.Collections.Generic;

namespace PatrickMod.Survivors.Patrick
{
    /// <summary>
    /// Constants give one spelling for animator layers, states, parameters, hitbox groups, child
    /// transforms and sound events. The static GameObject and sound-event fields are filled only by
    /// Init.
    /// </summary>
    public static class PatrickAssets
    {
        // animation/layer/param names
        public const string LayerGesture = "Gesture, Override";
        public const string LayerFullBody = "FullBody, Override";
        public const string BufferEmpty = "BufferEmpty";

        public const string ParamIsCarrying = "isCarrying";
        public const string ParamBellyBumpRate = "BellyBump.playbackRate";
        public const string ParamCarryRate = "Throw.playbackRate";
        public const string ParamHammerRate = "Hammer.playbackRate";
        public const string ParamCartwheelRate = "Cartwheel.playbackRate";
        public const string ParamBellyFlopRate = "Flop.playbackRate";

        public const string AnimSpinAttack = "spin_attack";
        public const string AnimSpinAttackUpgrade = "spin_attack_upgrade";
        public const string AnimCarryPickup = "carrypickup";
        public const string AnimCarryPickupFail = "carrypickupfail";
        public const string AnimCarryThrow = "carrythrow";
        public const string AnimHammerStart = "hammer_start_m";
        public const string AnimHammerSpin = "hammer_spin_m";
        public const string AnimHammerThrow = "hammer_throw_m";
        public const string AnimCartwheelLoop = "cartwheel_loop";
        public const string AnimCartwheelEnd = "cartwheel_end";
        public const string AnimBellyButtStart = "belly_butt_start";
        public const string AnimBellyButtFall = "belly_butt_fall";
        public const string AnimBellyButtLand = "belly_butt_land";
        public const string AnimBellyFaceStart = "belly_face_start";
        public const string AnimBellyFaceFall = "belly_face_fall";
        public const string AnimBellyFaceLand = "belly_face_land";

        // hitbox group and child names
        public const string GroupBelly = "BellyGroup";
        public const string GroupMachoBelly = "MachoBellyGroup";
        public const string GroupCartwheel = "CartwheelGroup";
        public const string GroupMachoCartwheel = "MachoCartwheelGroup";
        public const string GroupFlop = "FlopGroup";
        public const string ChildBellyHitbox = "BellyHitbox";
        public const string ChildMachoBellyHitbox = "MachoBellyHitbox";
        public const string ChildCartwheelHitbox = "CartwheelHitbox";
        public const string ChildMachoCartwheelHitbox = "MachoCartwheelHitbox";
        public const string ChildFlopHitbox = "FlopHitbox";
        public const string ChildHandR = "HandR";
        public const string ChildHandL = "HandL";
        public const string ChildCarryPoint = "CarryPoint";
        public const string ChildCartwheelShield = "CartwheelShield";
        public const string ChildModel = "Model";

        // sound events
        public const string SoundBellySwing = "Play_Patrick_SpinAttack";
        public const string SoundBellyHit = "Play_loader_m1_impact";
        public const string SoundMachoBellySwing = "Play_Patrick_SpinAttackMacho";
        public const string SoundDeflect = "Play_Patrick_Deflect";
        public const string SoundPickup = "Play_Patrick_Lift";
        public const string SoundPickupFail = "Play_acrid_m1_slash";
        public const string SoundThrow = "Play_Patrick_Throw";
        public const string SoundThrowImpact = "Play_Patrick_ThrowExplode";
        public const string SoundFruitThrow = "Play_Patrick_Throw";
        public const string SoundHammerChargeLoop = "Play_Patrick_HammerSpin";
        public const string SoundHammerChargeStop = "";
        public const string SoundHammerRelease = "Play_Patrick_HammerRelease";
        public const string SoundCartwheelStart = "Play_Patrick_Cartwheel";
        public const string SoundCartwheelHit = "Play_bison_headbutt_attack_hit";
        public const string SoundCartwheelEnd = "Play_bison_charge_attack_end_skid";
        public const string SoundFlopStart = "Play_Patrick_FlopStart";
        public const string SoundFlopFall = "Play_loader_R_variant_whooshDown";
        public const string SoundFlopLand = "Play_Patrick_FlopHit";
        public const string SoundHeadbuttLand = "Play_Patrick_FlopMacho";
        public const string SoundMachoCartwheel = "Play_Patrick_CartwheelMacho";
        public const string SoundJump = "Play_Patrick_Jump";
        public const string SoundDoubleJump = "Play_Patrick_DoubleJump";
        public const string SoundLand = "Play_Patrick_Land";
        public const string AnimDeath = "die";
        public const float CartwheelLoopLength = 1f;
        public const float MachoCartwheelLoopLength = 0.85f;
        // state length of the hammer_spin state
        public const float HammerLoopLength = 0.75f;

        /// <summary>
        /// Each entry pairs a sound event with a length value; the hurt lines are all under one
        /// second, while the celebration lines below are all over five.
        /// </summary>
        public readonly static VoiceLine[] VoiceOuch = new VoiceLine[]
        {
            new VoiceLine("Play_Patrick_Ouch1", 0.973f),
            new VoiceLine("Play_Patrick_Ouch2", 0.595f),
            new VoiceLine("Play_Patrick_Ouch3", 0.889f),
            new VoiceLine("Play_Patrick_Ouch4", 0.658f)
        };

        /// <summary>
        /// Death reuses the first hurt event and its length rather than a separate event.
        /// </summary>
        public readonly static VoiceLine VoiceDeath = new VoiceLine("Play_Patrick_Ouch1", 0.973f);

        public readonly static VoiceLine[] VoiceCelebrate = new VoiceLine[]
        {
            new VoiceLine("Play_Patrick_Celebrate1", 5.186f),
            new VoiceLine("Play_Patrick_Celebrate2", 5.464f),
            new VoiceLine("Play_Patrick_Celebrate3", 5.424f),
            new VoiceLine("Play_Patrick_Celebrate4", 5.471f)
        };

        /// <summary>
        /// A plain value pair, so reading an entry out of the arrays gives an independent copy.
        /// </summary>
        public struct VoiceLine
        {
            public string eventName;
            public float length;
            public VoiceLine(string e, float l) { eventName = e; length = l; }
        }

        public static GameObject bellySwingEffect;
        public static GameObject bellyHitEffect;
        public static GameObject throwImpactEffect;
        public static GameObject flopImpactEffect;
        public static GameObject flopRingEffect;

        public static NetworkSoundEventDef bellyHitSoundEvent;
        public static NetworkSoundEventDef cartwheelHitSoundEvent;
        public static NetworkSoundEventDef throwImpactSoundEvent;
        public static NetworkSoundEventDef deflectSoundEvent;

        public static GameObject fruitProjectilePrefab;
        public static GameObject fruitHealEffect;
        public static GameObject fruitIceEffect;
        public static GameObject fruitBandEffect;
        public static GameObject fruitHealOrbPrefab;
        public static GameObject freezyFruitProjectilePrefab;
        public static GameObject freezyFruitVisualPrefab;
        public static GameObject targetHandPrefab;
        public static GameObject fruitVisualPrefab;
        /// <summary>
        /// Init keeps the bundle here so LoadBundleEffectOr and CreateProjectiles can query it
        /// without a parameter. LoadBundleEffectOr treats a null bundle as missing and falls back
        /// to stock assets.
        /// </summary>
        private static AssetBundle _assetBundle;

        /// <summary>
        /// Order matters: _assetBundle must be assigned before CreateEffects and CreateProjectiles,
        /// which read it only through the static field. The sound event defs are created before any
        /// effect or projectile work.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            bellyHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(SoundBellyHit);
            cartwheelHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(SoundCartwheelHit);
            throwImpactSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(SoundThrowImpact);
            deflectSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(SoundDeflect);

            PatrickCombatVfx.Initialize(assetBundle);
            CreateEffects();
            CreateProjectiles();
            // The Contains check leaves the held fruit null when the bundle lacks it, and the
            // renderer conversion runs only on a loaded prefab.
            fruitVisualPrefab = assetBundle.Contains("PatrickFruitHeld") ? assetBundle.LoadAsset<GameObject>("PatrickFruitHeld") : null;
            if (fruitVisualPrefab)
                Modules.Asset.ConvertAllRenderersToHopooShader(fruitVisualPrefab);
            // Loaded without a Contains check; the null check below skips the renderer conversion
            // when nothing was loaded.
            freezyFruitVisualPrefab = assetBundle.LoadAsset<GameObject>("PatrickFreezyFruitHeld");
            if (freezyFruitVisualPrefab)
                Modules.Asset.ConvertAllRenderersToHopooShader(freezyFruitVisualPrefab);
            // A missing lock-on hand is only logged, and the field stays null.
            targetHandPrefab = assetBundle.Contains("PatrickTargetHand") ? assetBundle.LoadAsset<GameObject>("PatrickTargetHand") : null;
            if (!targetHandPrefab)
                Log.Warning("Patrick: PatrickTargetHand missing from the bundle; no lock-on hand");
        }

        /// <summary>
        /// Each effect is built independently, so a missing source leaves only its own field null.
        /// The heal orb is the only networked object built here.
        /// </summary>
        private static void CreateEffects()
        {
            // No stock fallback: the swing effect is null without the bundle asset, and it is
            // loaded with parentToTransform set.
            bellySwingEffect = LoadBundleEffectOr("PatrickBellySwingEffect",
                null, true);
            bellyHitEffect = LoadBundleEffectOr("PatrickBellyHitEffect",
                "Prefabs/Effects/ImpactEffects/ImpactMercSwing");
            throwImpactEffect = null;
            // Keys are tried in order, the short Addressables key first and then the full asset
            // path.
            fruitHealEffect = LoadGameEffect(
                "RoR2/DLC1/EliteEarth/AffixEarthHealExplosion.prefab",
                "Assets/RoR2/DLC1/Elites/EliteEarth/AffixEarthHealExplosion.prefab");
            // Replaces the stock effect with a rescaled clone; a null source passes through as
            // null.
            fruitHealEffect = CreateWatermelonHealEffect(fruitHealEffect);
            // The sphere flag lets sphere-mesh particles size themselves to the effect scale,
            // while the ring variant only shrinks its particles.
            fruitIceEffect = CreateFreezyEffect(LegacyResourcesAPI.Load<GameObject>(
                "Prefabs/Effects/ImpactEffects/AffixWhiteExplosion"), "PatrickFreezySphere", true);
            fruitBandEffect = CreateFreezyEffect(LegacyResourcesAPI.Load<GameObject>(
                "Prefabs/Effects/ImpactEffects/IceRingExplosion"), "PatrickFreezyRing", false);
            // The third argument registers the clone for networking, which a pickup spawned as a
            // networked object needs.
            fruitHealOrbPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>(
                "Prefabs/NetworkedObjects/HealPack"), "PatrickWatermelonHealOrb", true);
            // Assumes the heal pack has a HealthPickup. Healing comes only from the 0.05
            // fractional value, with the flat amount zeroed.
            HealthPickup orb = fruitHealOrbPrefab.GetComponentInChildren<HealthPickup>(true);
            orb.flatHealing = 0f;
            orb.fractionalHealing = 0.05f;
            // Every DestroyOnTimer, including those on inactive children, is set to 10 seconds.
            foreach (DestroyOnTimer dot in fruitHealOrbPrefab.GetComponentsInChildren<DestroyOnTimer>(true))
                dot.duration = 10f;
            // Removing the random start velocity and start force means a spawned orb gets no
            // launch impulse from these components.
            foreach (VelocityRandomOnStart random in fruitHealOrbPrefab.GetComponentsInChildren<VelocityRandomOnStart>(true))
                Object.DestroyImmediate(random);
            foreach (ApplyForceOnStart force in fruitHealOrbPrefab.GetComponentsInChildren<ApplyForceOnStart>(true))
                Object.DestroyImmediate(force);
            // Tinting the prefab means every spawned orb starts with the recoloured materials,
            // particles and lights.
            TintWatermelonOrbs(fruitHealOrbPrefab);
            fruitHealOrbPrefab.AddComponent<PatrickFruitHealOrbs>();
            // The body-flag whitelist is cleared, and gravitateAtFullHealth is turned off, so orbs
            // do not drift toward a body already at full health.
            foreach (GravitatePickup gravitate in fruitHealOrbPrefab.GetComponentsInChildren<GravitatePickup>(true))
            {
                gravitate.BodyFlagsWhitelist = CharacterBody.BodyFlags.None;
                gravitate.gravitateAtFullHealth = false;
            }
            // Added to the content pack's networked object list alongside the other registered
            // prefabs.
            Modules.ContentPacks.networkedObjectPrefabs.Add(fruitHealOrbPrefab);
            flopImpactEffect = null;
            // No stock fallback exists for the ring, so the PatrickOriginalFlopEffect component is
            // added only when the bundle supplies it.
            flopRingEffect = LoadBundleEffectOr("PatrickFlopRingEffect", null);
            if (flopRingEffect)
                flopRingEffect.AddComponent<PatrickOriginalFlopEffect>();
            // Null entries are skipped. For each present effect, scale from effect data is turned
            // off and the object lives 2.2 seconds, with its age reset when disabled so a
            // re-enabled instance restarts its timer. The effect must have both an EffectComponent
            // and a DestroyOnTimer, since their GetComponent results are not checked.
            foreach (GameObject impact in new GameObject[] { flopImpactEffect, flopRingEffect })
            {
                if (impact)
                {
                    impact.GetComponent<EffectComponent>().applyScale = false;
                    impact.GetComponent<DestroyOnTimer>().duration = 2.2f;
                    impact.GetComponent<DestroyOnTimer>().resetAgeOnDisable = true;
                }
            }
        }

        // bundle effect when the file exists, otherwise a named vanilla prefab as a
        // placeholder. Each Patrick effect is independent:
        // a missing custom asset falls back per-effect, never skipping the rest.
        private static GameObject LoadBundleEffectOr(string bundleName, string vanillaPath, bool parentToTransform = false)
        {
            if (_assetBundle && _assetBundle.Contains(bundleName))
                return Modules.Asset.LoadEffect(_assetBundle, bundleName, parentToTransform);
            // A null or empty path means there is no placeholder, and the caller gets null.
            if (string.IsNullOrEmpty(vanillaPath))
                return null;
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>(vanillaPath);
            // A missing stock prefab is logged, and the null is still returned to the caller.
            if (!vanilla)
                Log.Warning($"Patrick: vanilla placeholder effect {vanillaPath} not found; " +
                    $"that effect will be skipped");
            return vanilla;
        }

        /// <summary>
        /// Clones the stock heal explosion so that it follows the scale requested when the effect
        /// is spawned. The root scale is reset to one, EffectComponent applies the scale first, and
        /// particles scale with the hierarchy. Every particle system except the one named "Nova
        /// Sphere" is shrunk to 35%. The sphere is instead resized so its mesh radius maps to one
        /// unit, which makes the effect scale equal its world radius.
        /// </summary>
        private static GameObject CreateWatermelonHealEffect(GameObject source)
        {
            if (!source) return null;
            GameObject effect = PrefabAPI.InstantiateClone(source, "PatrickWatermelonHealExplosion", false);
            effect.transform.localScale = Vector3.one;
            // The result is used without a null check, so the source must carry an
            // EffectComponent.
            EffectComponent component = effect.GetComponent<EffectComponent>();
            component.applyScale = true;
            component.applyScaleFirst = true;
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                // Size, speed and emission shape are all multiplied by 0.35; for example, a start
                // size of 2 becomes 0.7.
                if (particles.name != "Nova Sphere")
                {
                    main.startSizeMultiplier *= 0.35f;
                    main.startSpeedMultiplier *= 0.35f;
                    ParticleSystem.ShapeModule particleShape = particles.shape;
                    particleShape.scale *= 0.35f;
                    continue;
                }
                ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
                // A sphere particle with no renderer or no mesh is left unchanged.
                Mesh mesh = renderer ? renderer.mesh : null;
                if (!mesh) continue;
                // The largest half-extent is taken as the mesh radius, and a start size of
                // 1/radius makes the particle one unit in radius. For example, extents of 0.5 give
                // size 2. The 0.0001 floor prevents division by zero for a flat or empty mesh.
                Vector3 extents = mesh.bounds.extents;
                float radius = Mathf.Max(extents.x, Mathf.Max(extents.y, extents.z));
                main.startSize3D = false;
                main.startSize = 1f / Mathf.Max(radius, 0.0001f);
                // Size over lifetime and the emission shape are disabled so the sphere keeps
                // exactly that size and emits from its centre.
                ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.sizeOverLifetime;
                sizeOverLifetime.enabled = false;
                ParticleSystem.ShapeModule shape = particles.shape;
                shape.enabled = false;
            }
            // Resetting age on disable lets a disabled instance run its full lifetime again when
            // re-enabled.
            foreach (DestroyOnTimer timer in effect.GetComponentsInChildren<DestroyOnTimer>(true))
                timer.resetAgeOnDisable = true;
            Modules.Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Recolours every renderer, trail, particle system and light on the prefab to one pink
        /// tint, keeping each source's alpha. Materials are copied with new Material rather than
        /// edited in place, so the stock materials the clone shares stay unchanged. The dictionary
        /// makes renderers that share a source material share one copy.
        /// </summary>
        private static void TintWatermelonOrbs(GameObject prefab)
        {
            Color tint = new Color(1f, 0.78f, 0.82f, 1f);
            // A 64-pixel ramp from transparent to the tint, for materials that use a remap
            // texture. Pixel i is the tint weighted by i/63, so pixel 0 is clear and pixel 63 is
            // the full tint; clamp wrapping keeps the ends from blending into each other.
            Texture2D ramp = new Texture2D(64, 1, TextureFormat.RGBA32, false)
            {
                name = "PatrickWatermelonFleshRamp",
                wrapMode = TextureWrapMode.Clamp
            };
            for (int i = 0; i < 64; i++)
                ramp.SetPixel(i, 0, Color.Lerp(Color.clear, tint, i / 63f));
            ramp.Apply();
            Dictionary<Material, Material> materials = new Dictionary<Material, Material>();
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] shared = renderer.sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                {
                    Material source = shared[i];
                    // Empty material slots are left as they are.
                    if (!source) continue;
                    if (!materials.TryGetValue(source, out Material replacement))
                    {
                        replacement = new Material(source) { name = $"PatrickRedOrb_{source.name}" };
                        // Whichever of these colour properties the shader has takes the tint but
                        // keeps the source alpha.
                        foreach (string color in new[] { "_Color", "_TintColor", "_BaseColor" })
                        {
                            if (replacement.HasProperty(color))
                            {
                                Color replacementColor = tint;
                                replacementColor.a = source.GetColor(color).a;
                                replacement.SetColor(color, replacementColor);
                            }
                        }
                        // Emission is set to 1.5 times the tint so it glows brighter than the base
                        // colour.
                        if (replacement.HasProperty("_EmissionColor"))
                            replacement.SetColor("_EmissionColor", tint * 1.5f);
                        if (replacement.HasProperty("_RemapTex"))
                            replacement.SetTexture("_RemapTex", ramp);
                        materials.Add(source, replacement);
                    }
                    // sharedMaterials returns a copy of the array, so the edited array has to be
                    // assigned back to take effect.
                    shared[i] = replacement;
                }
                renderer.sharedMaterials = shared;
                // Trail colours live on the renderer, not the material, so they are retinted
                // separately with their original alphas.
                if (renderer is TrailRenderer trail)
                {
                    Color start = tint, end = tint;
                    start.a = trail.startColor.a;
                    end.a = trail.endColor.a;
                    trail.startColor = start;
                    trail.endColor = end;
                }
            }
            // Start colour is always retinted, while colour over lifetime is retinted only when
            // that module is enabled.
            foreach (ParticleSystem particles in prefab.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                main.startColor = TintOrbColors(main.startColor, tint);
                var colorOverLifetime = particles.colorOverLifetime;
                if (colorOverLifetime.enabled)
                    colorOverLifetime.color = TintOrbColors(colorOverLifetime.color, tint);
            }
            foreach (Light light in prefab.GetComponentsInChildren<Light>(true))
                light.color = tint;
        }

        /// <summary>
        /// Only the colour keys become the tint; key times, every alpha key and the blend mode are
        /// kept. Editing the colorKeys array leaves the original untouched because the property
        /// returns a copy. A null gradient gives null.
        /// </summary>
        private static Gradient TintOrbGradient(Gradient original, Color tint)
        {
            if (original == null) return null;
            Gradient replacement = new Gradient();
            GradientColorKey[] colorKeys = original.colorKeys;
            for (int i = 0; i < colorKeys.Length; i++)
                colorKeys[i].color = tint;
            replacement.SetKeys(colorKeys, original.alphaKeys);
            replacement.mode = original.mode;
            return replacement;
        }

        /// <summary>
        /// Single and two-colour modes keep their own alphas. Gradient modes go through
        /// TintOrbGradient. The default branch covers the single-gradient and random-colour modes,
        /// and it restores the original mode because the Gradient constructor always sets mode to
        /// Gradient.
        /// </summary>
        private static ParticleSystem.MinMaxGradient TintOrbColors(ParticleSystem.MinMaxGradient original, Color tint)
        {
            switch (original.mode)
            {
                case ParticleSystemGradientMode.Color:
                    Color color = tint;
                    color.a = original.color.a;
                    return new ParticleSystem.MinMaxGradient(color);
                case ParticleSystemGradientMode.TwoColors:
                    Color min = tint, max = tint;
                    min.a = original.colorMin.a;
                    max.a = original.colorMax.a;
                    return new ParticleSystem.MinMaxGradient(min, max);
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(
                        TintOrbGradient(original.gradientMin, tint),
                        TintOrbGradient(original.gradientMax, tint));
                default:
                    return new ParticleSystem.MinMaxGradient(TintOrbGradient(original.gradient, tint))
                    {
                        mode = original.mode
                    };
            }
        }

        /// <summary>
        /// Same approach as the heal effect: the clone's root scale is reset, EffectComponent
        /// scales it if present, and particles follow the hierarchy scale. When sphere is set, mesh
        /// particles whose own name or mesh name contains "sphere" are normalised to unit radius.
        /// Every other particle is shrunk to 12% of its start size and 20% of its speed, emission
        /// shape and velocity-over-lifetime speed.
        /// </summary>
        private static GameObject CreateFreezyEffect(GameObject source, string name, bool sphere)
        {
            if (!source) return null;
            GameObject effect = PrefabAPI.InstantiateClone(source, name, false);
            effect.transform.localScale = Vector3.one;
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.applyScale = true;
                component.applyScaleFirst = true;
            }
            foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particles.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
                // Only mesh-mode renderers count, since billboards have no mesh to measure.
                Mesh mesh = renderer && renderer.renderMode == ParticleSystemRenderMode.Mesh ? renderer.mesh : null;
                if (sphere && mesh &&
                    (particles.name.ToLowerInvariant().Contains("sphere") ||
                    mesh.name.ToLowerInvariant().Contains("sphere")))
                {
                    // Same unit-radius sizing as the heal sphere: extents of 0.25 give a start
                    // size of 4.
                    Vector3 extents = mesh.bounds.extents;
                    float radius = Mathf.Max(extents.x, Mathf.Max(extents.y, extents.z));
                    main.startSize3D = false;
                    main.startSize = 1f / Mathf.Max(radius, 0.0001f);
                    ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.sizeOverLifetime;
                    sizeOverLifetime.enabled = false;
                    ParticleSystem.ShapeModule shape = particles.shape;
                    shape.enabled = false;
                    continue;
                }
                // With a 3D start size each axis is scaled separately; for example, 1, 2, 1
                // becomes 0.12, 0.24, 0.12.
                if (main.startSize3D)
                {
                    main.startSizeXMultiplier *= 0.12f;
                    main.startSizeYMultiplier *= 0.12f;
                    main.startSizeZMultiplier *= 0.12f;
                }
                else
                    main.startSizeMultiplier *= 0.12f;
                main.startSpeedMultiplier *= 0.2f;
                ParticleSystem.ShapeModule vanillaShape = particles.shape;
                vanillaShape.scale *= 0.2f;
                ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particles.velocityOverLifetime;
                velocityOverLifetime.speedModifierMultiplier *= 0.2f;
            }
            foreach (DestroyOnTimer timer in effect.GetComponentsInChildren<DestroyOnTimer>(true))
                timer.resetAgeOnDisable = true;
            Modules.Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Each key is checked for resource locations before loading, so an unknown key yields an
        /// empty list rather than a failed load. The first key with a location is loaded
        /// synchronously. If no key resolves, a warning is logged and null is returned.
        /// </summary>
        private static GameObject LoadGameEffect(params string[] keys)
        {
            foreach (string key in keys)
            {
                var locations = UnityEngine.AddressableAssets.Addressables
                    .LoadResourceLocationsAsync(key, typeof(GameObject)).WaitForCompletion();
                if (locations != null && locations.Count > 0)
                    return UnityEngine.AddressableAssets.Addressables
                        .LoadAssetAsync<GameObject>(locations[0]).WaitForCompletion();
            }
            Log.Warning("Patrick: Mending heal explosion effect was not found.");
            return null;
        }

        // the fruit is a clone of the commando grenade with its own impact and homing
        private static void CreateProjectiles()
        {
            // The stock grenade is checked first, so a missing source leaves both fruit
            // projectiles null.
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"))
            {
                Log.Warning("Patrick: CommandoGrenadeProjectile not found; fruit projectile disabled");
                return;
            }
            fruitProjectilePrefab = Modules.Asset.CloneProjectilePrefab(
                "CommandoGrenadeProjectile", "PatrickFruitProjectile");
            // the fruit handles its own impact instead of the grenade explosion
            UnityEngine.Object.DestroyImmediate(
                fruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>());
            // PatrickFruitImpact takes over impact handling now that the grenade explosion
            // component is removed.
            fruitProjectilePrefab.AddComponent<PatrickFruitImpact>();
            // Gravity on and zero drag give a plain ballistic arc.
            Rigidbody body = fruitProjectilePrefab.GetComponent<Rigidbody>();
            if (body)
            {
                body.useGravity = true;
                body.drag = 0f;
            }
            // updateAfterFiring is turned off, so ProjectileSimple does not keep driving the
            // velocity after launch.
            RoR2.Projectile.ProjectileSimple simple = fruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileSimple>();
            if (simple)
                simple.updateAfterFiring = false;
            // Ensures exactly one ProjectileTargetComponent exists without adding a duplicate.
            if (!fruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileTargetComponent>())
                fruitProjectilePrefab.AddComponent<RoR2.Projectile.ProjectileTargetComponent>();
            fruitProjectilePrefab.AddComponent<PatrickFruitHoming>();
            RoR2.Projectile.ProjectileController projectileController =
                fruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            // The bundle ghost replaces the grenade ghost when present, and the ghost address is
            // cleared so the address does not override the prefab.
            if (_assetBundle && _assetBundle.Contains("PatrickFruitGhost"))
            {
                projectileController.ghostPrefab = Modules.Asset.CreateProjectileGhostPrefab(
                    _assetBundle, "PatrickFruitGhost");
                projectileController.ghostPrefabAddress = null;
            }
            projectileController.startSound = "";
            Modules.Content.AddProjectilePrefab(fruitProjectilePrefab);

            // The freezy variant is cloned after the base is fully set up, so it inherits the
            // impact, homing, physics, target and ghost settings. It then marks its impact as
            // freezy, uses the GenericSecondary damage type and gets its own ghost from the
            // bundle.
            freezyFruitProjectilePrefab = PrefabAPI.InstantiateClone(
                fruitProjectilePrefab, "PatrickFreezyFruitProjectile", true);
            freezyFruitProjectilePrefab.GetComponent<PatrickFruitImpact>().freezy = true;
            freezyFruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileDamage>()
                .damageType = DamageTypeCombo.GenericSecondary;
            RoR2.Projectile.ProjectileController freezyController =
                freezyFruitProjectilePrefab.GetComponent<RoR2.Projectile.ProjectileController>();
            freezyController.ghostPrefab = Modules.Asset.CreateProjectileGhostPrefab(
                _assetBundle, "PatrickFreezyFruitGhost");
            freezyController.ghostPrefabAddress = null;
            Modules.Content.AddProjectilePrefab(freezyFruitProjectilePrefab);
        }
    }
}
