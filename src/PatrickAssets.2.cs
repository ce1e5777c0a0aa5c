using UnityEngine;
using HG;
using R2API;
using RoR2;
using UnityEngine.AddressableAssets;
using RoR2.Skills;
using RoR2.Projectile;
using RoR2.Networking;
using PatrickMod.Modules;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickAssets
    {
        // Animator layers / buffer
        public const string LayerGesture = "Gesture, Override";
        public const string LayerFullBody = "FullBody, Override";
        public const string BufferEmpty = "BufferEmpty";

        // Animator params
        public const string ParamIsCarrying = "isCarrying";
        public const string ParamBellyBumpRate = "BellyBump.playbackRate";
        public const string ParamCarryRate = "Throw.playbackRate";
        public const string ParamHammerRate = "Hammer.playbackRate";
        public const string ParamCartwheelRate = "Cartwheel.playbackRate";
        public const string ParamBellyFlopRate = "Flop.playbackRate";

        // animation clips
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

        // hitbox and emitter child object names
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

        // death animation clip
        public const string AnimDeath = "die";

        // loop clip lengths (seconds)
        public const float CartwheelLoopLength = 1f;
        public const float MachoCartwheelLoopLength = 0.85f;
        public const float HammerLoopLength = 0.75f;

        // effects: bundle assets, vanilla placeholders where the bundle lacks them
        public static GameObject bellySwingEffect;
        public static GameObject bellyHitEffect;
        public static GameObject throwImpactEffect;
        public static GameObject flopImpactEffect;
        public static GameObject flopRingEffect;

        // network-registered impact sounds
        public static NetworkSoundEventDef bellyHitSoundEvent;
        public static NetworkSoundEventDef cartwheelHitSoundEvent;
        public static NetworkSoundEventDef throwImpactSoundEvent;
        public static NetworkSoundEventDef deflectSoundEvent;

        // projectile prefabs
        public static GameObject fruitProjectilePrefab;

        // the lock-on hand (bundle asset)
        public static GameObject targetHandPrefab;

        // the held fruit visual (bundle asset)
        public static GameObject fruitVisualPrefab;

        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            bellyHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef(SoundBellyHit);
            cartwheelHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef(SoundCartwheelHit);
            throwImpactSoundEvent = Content.CreateAndAddNetworkSoundEventDef(SoundThrowImpact);
            deflectSoundEvent = Content.CreateAndAddNetworkSoundEventDef(SoundDeflect);

            CreateEffects();
            CreateProjectiles();

            fruitVisualPrefab = assetBundle.Contains("PatrickFruitHeld") ? assetBundle.LoadAsset<GameObject>("PatrickFruitHeld") : null;
            if (fruitVisualPrefab)
                Asset.ConvertAllRenderersToHopooShader(fruitVisualPrefab);

            targetHandPrefab = assetBundle.Contains("PatrickTargetHand") ? assetBundle.LoadAsset<GameObject>("PatrickTargetHand") : null;
            if (!targetHandPrefab)
                Log.Warning("Patrick: PatrickTargetHand missing from the bundle; no lock-on hand");
        }

        private static void CreateEffects()
        {
            bellySwingEffect = LoadBundleEffectOr("PatrickBellySwingEffect", null, parentToTransform: true); // no vanilla fallback
            bellyHitEffect = LoadBundleEffectOr("PatrickBellyHitEffect", "Prefabs/Effects/ImpactEffects/ImpactMercSwing");
            throwImpactEffect = LoadBundleEffectOr("PatrickThrowImpactEffect", "Prefabs/Effects/ImpactEffects/PodGroundImpact");
            flopImpactEffect = LoadBundleEffectOr("PatrickFlopImpactEffect", "Prefabs/Effects/ImpactEffects/PodGroundImpact");
            flopRingEffect = LoadBundleEffectOr("PatrickFlopRingEffect", "Prefabs/Effects/ImpactEffects/BeetleGuardGroundSlam");
        }

        // bundle effect if present, otherwise the vanilla placeholder
        private static GameObject LoadBundleEffectOr(string bundleName, string vanillaPath, bool parentToTransform = false)
        {
            if (_assetBundle && _assetBundle.Contains(bundleName))
                return Asset.LoadEffect(_assetBundle, bundleName, parentToTransform);

            if (string.IsNullOrEmpty(vanillaPath))
                return null;

            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>(vanillaPath);
            if (!vanilla)
                Log.Warning("Patrick: vanilla placeholder effect " + vanillaPath + " not found; that effect will be skipped");
            return vanilla;
        }

        private static void CreateProjectiles()
        {
            if (!LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"))
            {
                Log.Warning("Patrick: CommandoGrenadeProjectile not found; fruit projectile disabled");
                return;
            }

            fruitProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "PatrickFruitProjectile"); 

            // replace the grenade's explosion with the fruit's own
            UnityEngine.Object.DestroyImmediate(fruitProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ProjectileImpactExplosion impact = fruitProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            impact.blastRadius = 4f;
            impact.blastDamageCoefficient = 1f;
            impact.blastProcCoefficient = 1f;
            impact.falloffModel = BlastAttack.FalloffModel.None;
            impact.destroyOnEnemy = true;
            impact.destroyOnWorld = true;
            impact.lifetime = 15f;
            impact.impactEffect = throwImpactEffect;
            impact.lifetimeExpiredSound = null;
            impact.timerAfterImpact = false;
            impact.lifetimeAfterImpact = 0f;

            // throw arc: gravity on, no drag
            Rigidbody rb = fruitProjectilePrefab.GetComponent<Rigidbody>();
            if (rb)
            {
                rb.useGravity = true;
                rb.drag = 0f;
            }
            ProjectileSimple simple = fruitProjectilePrefab.GetComponent<ProjectileSimple>();
            if (simple)
            {
                simple.updateAfterFiring = false;
            }

            if (!fruitProjectilePrefab.GetComponent<ProjectileTargetComponent>())
                fruitProjectilePrefab.AddComponent<ProjectileTargetComponent>();

            fruitProjectilePrefab.AddComponent<PatrickFruitHoming>();

            ProjectileController controller = fruitProjectilePrefab.GetComponent<ProjectileController>();

            if ((Object)_assetBundle && _assetBundle.Contains("PatrickFruitGhost"))
            {
                controller.ghostPrefab = Asset.CreateProjectileGhostPrefab(_assetBundle, "PatrickFruitGhost");
                controller.ghostPrefabAddress = null;
            }
            controller.startSound = "";

            Content.AddProjectilePrefab(fruitProjectilePrefab);
        }

        public static readonly VoiceLine[] VoiceOuch = new[]
        {
            new VoiceLine("Play_Patrick_Ouch1", 0.973f),
            new VoiceLine("Play_Patrick_Ouch2", 0.595f),
            new VoiceLine("Play_Patrick_Ouch3", 0.889f),
            new VoiceLine("Play_Patrick_Ouch4", 0.658f)
        };
        public static readonly VoiceLine VoiceDeath = new VoiceLine("Play_Patrick_Ouch1", 0.973f);
        public static readonly VoiceLine[] VoiceCelebrate = new[]
        {
            new VoiceLine("Play_Patrick_Celebrate1", 5.186f),
            new VoiceLine("Play_Patrick_Celebrate2", 5.464f),
            new VoiceLine("Play_Patrick_Celebrate3", 5.424f),
            new VoiceLine("Play_Patrick_Celebrate4", 5.471f),
        };

        public struct VoiceLine
        {
            public string eventName;
            public float length;

            public VoiceLine(string e, float l)
            {
                eventName = e;
                length = l;
            }
        }
    }
}
