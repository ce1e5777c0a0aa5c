/*
 * Picks an idle variant each frame from whichever cosmetic child mesh is active, writes it to the
 * animator, and logs only when the value changes.
 */
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    // Mirrors the current model's hangover/moustache meshes into the animator's idleVariant
    // float (0 = normal, 1 = hangover, 2 = moustache).
    // Also logs the resolved variant (throttled to changes).
    public class PatrickIdleVariant : MonoBehaviour
    {
        private static readonly int IdleVariant = Animator.StringToHash("idleVariant");
        private Animator animator;
        private GameObject hungover;
        private GameObject mustache;
        /// <summary>
        /// -1 matches no variant, so the first Update always logs.
        /// </summary>
        private float lastVariant = -1f;

        private void Awake()
        {
            animator = GetComponent<Animator>();
            // Transform.Find with a plain name looks only at direct children, so a mesh nested
            // deeper is never found and its variant never shows.
            Transform h = transform.Find("HungoverMesh");
            if (h) hungover = h.gameObject;
            Transform m = transform.Find("MustacheMesh");
            if (m) mustache = m.gameObject;
        }

        private void Update()
        {
            if (!animator) return;
            // Hangover wins when both meshes are active.
            float variant = (hungover && hungover.activeSelf) ? 1f : (mustache && mustache.activeSelf) ? 2f : 0f;
            animator.SetFloat(IdleVariant, variant);
            if (variant != lastVariant)
            {
                lastVariant = variant;
                Log.Info($"Patrick: {name} idle/run variant -> {variant} (0 normal, 1 hangover, 2 kelp moustache)");
            }
        }
    }
}
