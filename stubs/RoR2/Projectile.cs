// Stand-in for the game Risk of Rain 2 (namespace RoR2.Projectile): projectiles fired through the
// ProjectileManager fly on their rigidbody, sweep their path for world and hurt boxes each step and
// tell their impact behaviours what they hit; written plainly from what PatrickMod calls.
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior { void OnProjectileImpact(ProjectileImpactInfo impactInfo); }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit, useSpeedOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            var go = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            go.name = info.projectilePrefab.name;
            var controller = go.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                var ownerBody = info.owner ? info.owner.GetComponent<CharacterBody>() : null;
                if (controller.teamFilter && ownerBody && ownerBody.teamComponent) controller.teamFilter.teamIndex = ownerBody.teamComponent.teamIndex;
            }
            var damage = go.GetComponent<ProjectileDamage>();
            if (damage) { damage.damage = info.damage; damage.crit = info.crit; damage.force = info.force; }
            var target = go.GetComponent<ProjectileTargetComponent>();
            if (target && info.target) target.target = info.target.transform;
            var simple = go.GetComponent<ProjectileSimple>();
            float speed = info.useSpeedOverride ? info.speedOverride : simple ? simple.desiredForwardSpeed : 0f;
            if (simple) simple.desiredForwardSpeed = speed;
            var rb = go.GetComponent<Rigidbody>();
            if (rb) rb.velocity = go.transform.forward * speed;
            World.Print($"projectile: {go.name} fired by {(info.owner ? info.owner.name : "-")} damage {info.damage:0.##}{(info.crit ? " (crit)" : "")} speed {speed:0.##}");
        }
    }

    [RequireComponent(typeof(TeamFilter))]
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public AssetReferenceGameObject ghostPrefabAddress;
        public TeamFilter teamFilter;
        public string startSound;
        public float procCoefficient = 1f;
        public float radius = 0.3f;
        private Vector3 previous;

        private void Awake() { if (!teamFilter) teamFilter = GetComponent<TeamFilter>(); previous = transform.position; }
        private void Start() { if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject); }

        /// <summary>Sweeps the path flown since the last step and reports the nearest hit to the impact behaviours.</summary>
        private void FixedUpdate()
        {
            if (World.IsDestroying(gameObject)) return;
            var current = transform.position;
            var delta = current - previous;
            var start = previous;
            previous = current;
            if (delta.sqrMagnitude < 1e-8f) return;
            // The game's projectile controller gets impacts from Unity collision callbacks. This
            // stub instead casts a sphere of the given radius along each fixed step's path and
            // reports only the nearest hit. It skips hurt boxes that belong to the owner or to
            // dead bodies.
            var hits = Physics.SphereCastAll(start, radius, delta, delta.magnitude, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)
                .Where(h => !IsOwn(h.collider)).OrderBy(h => h.distance).ToArray();
            if (hits.Length == 0) return;
            var info = new ProjectileImpactInfo { collider = hits[0].collider, estimatedPointOfImpact = hits[0].point, estimatedImpactNormal = hits[0].normal };
            foreach (var behaviour in GetComponents<IProjectileImpactBehavior>()) behaviour.OnProjectileImpact(info);
        }

        private bool IsOwn(Collider c)
        {
            var box = c.GetComponent<HurtBox>();
            return box && box.healthComponent && (box.healthComponent.gameObject == owner || !box.healthComponent.alive);
        }

        private void OnDestroy() => World.Print($"projectile: {name} destroyed");
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f, lifetime = 5f;
        public bool updateAfterFiring = true;
        private float age;
        public void SetForwardSpeed(float speed) { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = transform.forward * speed; }
        private void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed(desiredForwardSpeed);
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileTargetComponent : MonoBehaviour { public Transform target; }

    /// <summary>On impact: one blast of its radius for the projectile's damage, then the projectile goes.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 3f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        private bool done;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // The game's component has its own settings for detonating on enemies, on the world or
            // after a delay. This stub explodes on the first impact of any kind, with no falloff,
            // and removes the projectile at once.
            if (done) return;
            done = true;
            var controller = GetComponent<ProjectileController>();
            var damage = GetComponent<ProjectileDamage>();
            new BlastAttack
            {
                attacker = controller ? controller.owner : null, inflictor = gameObject,
                teamIndex = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                baseDamage = (damage ? damage.damage : 0f) * blastDamageCoefficient, crit = damage && damage.crit,
                position = impactInfo.estimatedPointOfImpact, radius = blastRadius, procCoefficient = blastProcCoefficient,
                falloffModel = BlastAttack.FalloffModel.None, attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            Destroy(gameObject);
        }
    }

    public class ProjectileGhostController : MonoBehaviour { }
}
