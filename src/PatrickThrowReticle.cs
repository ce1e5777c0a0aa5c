/*
 * Shows a floating glove marker over whichever HurtBox the owner's aim would lock for the throw,
 * and lets the skill read that lock back. Show and Hide only set or clear the active flag. Update
 * runs the ray search each frame, creates the glove on first use, and eases its scale, alpha and
 * position. GetLocked trusts a target only while the glove is visible.
 */
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    // Target reticle for the throws. On the owner: looks for a lockable HurtBox along the aim
    // ray and shows the target-hand reticle floating 0.6 m above it. On lock-on it starts large and
    // transparent, then shrinks and fades in; it is hidden when no target is found.
    public class PatrickThrowReticle : MonoBehaviour
    {
        private const float Size = 2.2f;
        private const float StartSizeMul = 4f;   // starts this many times larger and shrinks to Size over AppearTime
        private const float AppearTime = 0.30f;  // seconds from lock-on to full size
        private const float HoverHeight = 0.6f;
        private const float BobHeight = 0.25f, BobSpeed = 2.2f;
        /// <summary>
        /// The per-frame follow fraction is 1 - exp(-20 * dt), so at 60 fps about 28% of the
        /// remaining gap closes each frame, and the rate stays the same at any frame rate.
        /// </summary>
        private const float FollowSharpness = 20f;

        private CharacterBody owner;
        private GameObject ignore;
        private float distance;
        private bool active;

        private GameObject hand;
        private Material[] materials;
        private HurtBox target;
        private float appearTimer;
        private Vector3 smoothedPos;

        public static void Show(CharacterBody body, GameObject ignore, float distance)
        {
            if (!body || !PatrickAssets.targetHandPrefab) return;
            // The component is added on first use and reused after that, and each call refreshes
            // owner, ignore and range.
            var r = body.GetComponent<PatrickThrowReticle>() ?? body.gameObject.AddComponent<PatrickThrowReticle>();
            r.owner = body; r.ignore = ignore; r.distance = distance; r.active = true;
        }

        public static HurtBox GetLocked(CharacterBody body)
        {
            var r = body ? body.GetComponent<PatrickThrowReticle>() : null;
            // After Hide this returns null at once, even before Update has hidden the glove.
            return (r && r.active && r.target && r.hand && r.hand.activeSelf) ? r.target : null;
        }

        public static void Hide(CharacterBody body)
        {
            var r = body ? body.GetComponent<PatrickThrowReticle>() : null;
            // The glove stays up until the next Update finds nothing and hides it.
            if (r) r.active = false;
        }

        private void Update()
        {
            HurtBox found = null;
            if (active && owner && owner.inputBank)
            {
                var ray = new Ray(owner.inputBank.aimOrigin, owner.inputBank.aimDirection);
                found = PatrickSkillHelpers.FindThrowTarget(owner, ray, distance, ignore);
            }
            if (!found)
            {
                target = null;
                if (hand) hand.SetActive(false);
                return;
            }

            if (!hand)
            {
                hand = Instantiate(PatrickAssets.targetHandPrefab);
                // Renderer.material makes per-renderer copies, so fading never touches the shared
                // material, and OnDestroy frees these copies.
                materials = System.Array.ConvertAll(hand.GetComponentsInChildren<Renderer>(true), r => r.material);
            }
            Vector3 topPos = TopOf(found);

            // A new target, or a glove that was hidden, restarts the grow-in and snaps the
            // position.
            if (found != target || !hand.activeSelf)
            {
                target = found;
                appearTimer = 0f;
                smoothedPos = topPos;          // pop in over the target, no trail from the old spot
                hand.SetActive(true);
            }

            appearTimer += Time.deltaTime;
            float t = Mathf.Clamp01(appearTimer / AppearTime);
            // At t = 0.5, shrink = 1 - 0.125 = 0.875, which gives alpha 0.875 and scale 2.2 *
            // Lerp(4, 1, 0.875) = 3.025. At t = 0 the glove is 8.8 and fully clear.
            float shrink = 1f - (1f - t) * (1f - t) * (1f - t);   // ease-out cubic

            smoothedPos = Vector3.Lerp(smoothedPos, topPos, 1f - Mathf.Exp(-FollowSharpness * Time.deltaTime));
            // The bob stays between 0 and 0.25 m above the smoothed point and cycles 2.2 times a
            // second.
            float bob = (Mathf.Sin(Time.time * BobSpeed * 2f * Mathf.PI) * .5f + .5f) * BobHeight;
            hand.transform.position = smoothedPos + Vector3.up * bob;

            var cam = Camera.main;
            if (cam)
            {
                Vector3 flat = cam.transform.position - hand.transform.position;   // glove palm faces -forward
                flat.y = 0f;
                // Only yaw changes, so the glove stays upright, and the length check avoids a zero
                // look direction when the camera is straight above.
                if (flat.sqrMagnitude > 0.001f) hand.transform.rotation = Quaternion.LookRotation(-flat.normalized, Vector3.up);
            }
            hand.transform.localScale = Vector3.one * Size * Mathf.Lerp(StartSizeMul, 1f, shrink);

            foreach (var m in materials)
            {
                if (m && m.HasProperty("_Color"))
                {
                    var c = m.color; c.a = shrink; m.color = c;   // fade in as it shrinks
                }
            }
        }

        private static Vector3 TopOf(HurtBox hb)
        {
            HealthComponent hc = hb.healthComponent;
            CharacterBody body = hc ? hc.body : null;
            // The body's main hurtbox is preferred, so the marker sits above the whole character
            // rather than only the part that was hit. The transform position is used when there is
            // no collider.
            Collider col = (body && body.mainHurtBox) ? body.mainHurtBox.collider : hb.collider;
            Vector3 p = col
                ? new Vector3(col.bounds.center.x, col.bounds.max.y, col.bounds.center.z)
                : hb.transform.position;
            return p + Vector3.up * HoverHeight;
        }

        private void OnDisable() { if (hand) hand.SetActive(false); }
        private void OnDestroy()
        {
            if (hand) Destroy(hand);
            if (materials != null) foreach (var m in materials) if (m) Destroy(m);
        }
    }
}
