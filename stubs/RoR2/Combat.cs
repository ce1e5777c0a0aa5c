// Stand-in for the game Risk of Rain 2 (namespaces RoR2, RoR2.Audio) and the Wwise sound engine
// (AkSoundEngine): damage, blast and overlap attacks, target search, buffs, effects, sounds and
// pickups, written plainly from what PatrickMod calls. Sounds and effects are printed, not played.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint { Generic = 0, NonLethal = 1, Stun1s = 32, Freeze2s = 256, BypassArmor = 2 }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t };
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };
    }

    public enum DamageColorIndex { Default, Bleed, Heal, Item }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
    public struct ProcChainMask { public uint mask; }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position, force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public float damageDealt;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public TeamIndex victimTeamIndex;
    }

    public class GlobalEventManager
    {
        public static readonly GlobalEventManager instance = new GlobalEventManager();
        public static event Action<DamageReport> onServerDamageDealt;
        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        /// <summary>On-hit item effects; the stand-in's bodies carry no items.</summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        /// <summary>
        /// Empty in this stub; in the game this method applies the item effects that trigger on any
        /// hit.
        /// </summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    internal static class Hits
    {
        /// <summary>Whether an attacker of the team may hurt this health component.</summary>
        internal static bool CanHit(HealthComponent victim, TeamIndex team, GameObject attacker, AttackerFiltering filtering)
        {
            if (!victim || !victim.alive) return false;
            if (victim.gameObject == attacker) return filtering == AttackerFiltering.AlwaysHitSelf;
            var victimTeam = victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamIndex.None;
            return victimTeam != team || team == TeamIndex.None;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public float baseDamage, baseForce, radius, procCoefficient = 1f;
        public Vector3 bonusForce, position;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        /// <summary>Damages each health component once whose hurt box lies within the radius.</summary>
        public Result Fire()
        {
            World.Print($"blast: r={radius:0.##} at {position} base {baseDamage:0.##} team {teamIndex}");
            var victims = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)
                .Select(c => c.GetComponent<HurtBox>()).Where(h => h && h.healthComponent)
                .GroupBy(h => h.healthComponent).Select(g => g.First()).ToArray();
            int hits = 0;
            foreach (var hurtBox in victims)
            {
                var victim = hurtBox.healthComponent;
                if (!Hits.CanHit(victim, teamIndex, attacker, attackerFiltering)) continue;
                var closest = hurtBox.collider ? hurtBox.collider.ClosestPoint(position) : hurtBox.transform.position;
                float distance = (closest - position).magnitude;
                float falloff = falloffModel == FalloffModel.None ? 1f : falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(distance / Math.Max(radius, 1e-3f)) : (distance < radius * 0.25f ? 1f : 0.5f);
                var away = (victim.transform.position - position).normalized;
                var info = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, position = closest,
                    force = away * baseForce * falloff + bonusForce, procCoefficient = procCoefficient, damageColorIndex = damageColorIndex, damageType = damageType
                };
                victim.TakeDamage(info);
                hits++;
            }
            return new Result { hitCount = hits };
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        /// <summary>Hits each health component in the group's boxes once per attack.</summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            bool any = false;
            foreach (var box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy) continue;
                var t = box.transform;
                foreach (var c in Physics.OverlapBox(t.position, t.lossyScale * 0.5f, t.rotation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                {
                    var hurtBox = c.GetComponent<HurtBox>();
                    var victim = hurtBox ? hurtBox.healthComponent : null;
                    if (!victim || ignoredHealthComponentList.Contains(victim) || !Hits.CanHit(victim, teamIndex, attacker, AttackerFiltering.NeverHitSelf)) continue;
                    ignoredHealthComponentList.Add(victim);
                    var away = victim.transform.position - (attacker ? attacker.transform.position : t.position); away.y = 0f;
                    victim.TakeDamage(new DamageInfo
                    {
                        attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = c.ClosestPoint(t.position),
                        force = forceVector + away.normalized * pushAwayForce, procCoefficient = procCoefficient, damageType = damageType
                    });
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, c.ClosestPoint(t.position), Vector3.up, true);
                    if (impactSound != NetworkSoundEventIndex.Invalid) EffectManager.SimpleSoundEffect(impactSound, c.ClosestPoint(t.position), true);
                    hitResults?.Add(hurtBox);
                    any = true;
                }
            }
            return any;
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter;
        public bool filterByLoS = true, filterByDistinctEntity;
        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        private List<(HurtBox box, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        /// <summary>Collects the main hurt boxes of living bodies on the wanted teams inside the cone.</summary>
        public void RefreshCandidates()
        {
            candidates = new List<(HurtBox, float, float)>();
            for (var team = TeamIndex.Neutral; team < TeamIndex.Count; team++)
            {
                if (!teamMaskFilter.HasTeam(team)) continue;
                foreach (var member in TeamComponent.GetTeamMembers(team))
                {
                    var body = member.GetComponent<CharacterBody>();
                    var box = body ? body.mainHurtBox : null;
                    if (!box || !box.healthComponent || !box.healthComponent.alive) continue;
                    var to = box.transform.position - searchOrigin;
                    float d = to.magnitude;
                    float angle = searchDirection.sqrMagnitude > 0f ? Vector3.Angle(searchDirection, to) : 0f;
                    if (d < minDistanceFilter || d > maxDistanceFilter || angle > maxAngleFilter) continue;
                    if (filterByLoS && Physics.Linecast(searchOrigin, box.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                    candidates.Add((box, d, angle));
                }
            }
            if (filterByDistinctEntity) candidates = candidates.GroupBy(c => c.box.healthComponent).Select(g => g.First()).ToList();
            if (sortMode == SortMode.Distance) candidates = candidates.OrderBy(c => c.distance).ToList();
            else if (sortMode == SortMode.Angle) candidates = candidates.OrderBy(c => c.angle).ToList();
            else if (sortMode == SortMode.DistanceAndAngle) candidates = candidates.OrderBy(c => c.distance * c.angle).ToList();
        }

        public void FilterOutGameObject(GameObject go) => candidates.RemoveAll(c => c.box.healthComponent.gameObject == go);
        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box).ToArray();
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack, isDebuff;
        public Sprite iconSprite;
        public int buffIndex = -1;
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            /// <summary>
            /// This buff is never added to a content pack here, so ContentManager never gives it a
            /// catalog index and its buffIndex stays -1. In the game, the content load gives this
            /// buff a valid index.
            /// </summary>
            public static readonly BuffDef FreezeImmune = new BuffDef { name = "bdFreezeImmune" };
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, applyScaleFirst, parentToReferencedTransform;
        public EffectData effectData;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
        public string prefabName => prefab ? prefab.name : "";
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // The transmit flag is ignored in this stub. In the game, true also sends the effect
            // to clients.
            if (!effectPrefab) return;
            var effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            effect.name = effectPrefab.name;
            var component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData;
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
            }
            World.Print($"effect: {effectPrefab.name} at {effectData.origin} scale {effectData.scale:0.##}");
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 position, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 position, bool transmit)
        {
            var def = NetworkSoundEventCatalog.Get(soundEventIndex);
            if (def) World.Print($"sound: {def.eventName} at {position}");
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        public bool resetAgeOnDisable;
        private float age;
        private void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
        private void OnDisable() { if (resetAgeOnDisable) age = 0f; }
    }

    /// <summary>Gives a rigidbody a random start speed (a stock heal pack carries it).</summary>
    public class VelocityRandomOnStart : MonoBehaviour
    {
        public float minSpeed = 10f, maxSpeed = 20f;
        private void Start() { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = UnityEngine.Random.insideUnitSphere.normalized * UnityEngine.Random.Range(minSpeed, maxSpeed); }
    }

    public class ApplyForceOnStart : MonoBehaviour
    {
        public Vector3 localForce = new Vector3(0f, 10f, 0f);
        private void Start() { var rb = GetComponent<Rigidbody>(); if (rb) rb.AddForce(transform.rotation * localForce, ForceMode.VelocityChange); }
    }

    /// <summary>Draws its pickup towards the nearest ally that needs it.</summary>
    public class GravitatePickup : MonoBehaviour
    {
        public Rigidbody rigidbody;
        public TeamFilter teamFilter;
        public float acceleration = 5f, maxSpeed = 40f;
        public CharacterBody.BodyFlags BodyFlagsWhitelist;
        public bool gravitateAtFullHealth = true;
        private void FixedUpdate()
        {
            if (!rigidbody || !teamFilter) return;
            var collider = GetComponent<Collider>();
            foreach (var member in TeamComponent.GetTeamMembers(teamFilter.teamIndex))
            {
                var body = member.GetComponent<CharacterBody>();
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                if (!gravitateAtFullHealth && body.healthComponent.health >= body.healthComponent.fullHealth) continue;
                if (collider && collider.Distance(body.corePosition) > 0f) continue;
                var to = (body.corePosition - rigidbody.position).normalized;
                rigidbody.velocity = Vector3.MoveTowards(rigidbody.velocity, to * maxSpeed, acceleration);
                return;
            }
        }
    }

    /// <summary>Heals the first living ally of its team that touches its trigger, then goes away.</summary>
    public class HealthPickup : MonoBehaviour
    {
        public GameObject baseObject;
        public TeamFilter teamFilter;
        public float flatHealing, fractionalHealing;
        private void FixedUpdate()
        {
            var trigger = GetComponent<Collider>();
            if (!trigger || !trigger.enabled || !teamFilter || !baseObject) return;
            foreach (var member in TeamComponent.GetTeamMembers(teamFilter.teamIndex))
            {
                var body = member.GetComponent<CharacterBody>();
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                var motor = body.characterMotor;
                float reach = motor ? motor.capsuleRadius : 0.5f;
                if (trigger.Distance(body.corePosition) > reach + (motor ? motor.capsuleHeight * 0.5f : 0f)) continue;
                World.Print($"pickup: {baseObject.name} collected by {body.name}");
                body.healthComponent.Heal(flatHealing + fractionalHealing * body.healthComponent.fullHealth, default);
                Destroy(baseObject);
                return;
            }
        }
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
    }
}

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }

    public static class NetworkSoundEventCatalog
    {
        private static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        internal static void Add(NetworkSoundEventDef def) { def.index = (NetworkSoundEventIndex)defs.Count; defs.Add(def); }
        public static NetworkSoundEventDef Get(NetworkSoundEventIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
    }
}

public enum AkCurveInterpolation { Log3, Sine, Log1, InvSCurve, Linear, SCurve, Exp1, SineRecip, Exp3 }

public static class AkSoundEngine
{
    private static uint nextId = 1;
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName)) return 0;
        World.Print($"sound: {eventName} on {(gameObject ? gameObject.name : "-")}");
        return nextId++;
    }
    /// <summary>
    /// Both overloads do nothing in this stub. Wwise stops the sound playing under that ID, and the
    /// second overload fades it out over the given duration and curve.
    /// </summary>
    public static void StopPlayingID(uint playingId) { }
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation curve) { }
}
