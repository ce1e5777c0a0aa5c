/*
 * Draws a trail and a stream of bubbles under a hand transform during a hand attack. Attach builds
 * the child object with the trail switched off. Callers turn it on and off with SetEmitting while
 * the swing runs, then call Finish once, which hands the trail and bubbles off so they can fade
 * out after this object is destroyed.
 */
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components {
    public class PatrickHandAttackVfx : MonoBehaviour {
        TrailRenderer trail;
        ParticleSystem bubbles;
        bool emitting;
        float bubbleBudget;

        /// <summary>
        /// Returns null when the hand or the shared hand material is missing, so callers must check
        /// the result before calling SetEmitting or Finish.
        /// </summary>
        public static PatrickHandAttackVfx Attach(Transform hand) {
            if (!hand || !PatrickCombatVfx.handMaterial) {
                return null;
            }
            var go = new GameObject("PatrickAttackHandTrail");
            go.transform.SetParent(hand, false);
            var result = go.AddComponent<PatrickHandAttackVfx>();
            result.trail = go.AddComponent<TrailRenderer>();
            result.trail.sharedMaterial = PatrickCombatVfx.handMaterial;
            result.trail.time = 0.18f;
            result.trail.widthMultiplier = 0.14f;
            result.trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            result.trail.minVertexDistance = 0.035f;
            result.trail.startColor = new Color(0.65f, 0.55f, 1f, 0.65f);
            result.trail.endColor = new Color(0.4f, 0.7f, 1f, 0f);
            result.trail.emitting = false;
            result.bubbles = PatrickCombatVfx.CreateBubbles(go.transform);
            return result;
        }

        public void SetEmitting(bool active) {
            if (active && !emitting) {
                // Clearing only when emission switches from off to on drops old trail points, so a
                // new swing does not draw a line from where the last swing ended.
                trail.Clear();
            }
            emitting = active;
            trail.emitting = active;
        }

        void Update() {
            if (!emitting || !bubbles) {
                return;
            }
            // Accumulates 45 bubbles per second and emits only whole ones. At 60 fps, with a step
            // of about 0.0167 s, the budget grows by 0.75 per frame, so three bubbles go out every
            // four frames and the remainder carries over.
            bubbleBudget += Time.deltaTime * 45f;
            while (bubbleBudget >= 1f) {
                bubbleBudget -= 1f;
                bubbles.Emit(new ParticleSystem.EmitParams {
                    position = transform.position,
                    velocity = Vector3.up * Random.Range(0.25f, 0.7f) + Random.insideUnitSphere * 0.35f
                }, 1);
            }
        }

        public void Finish() {
            SetEmitting(false);
            PatrickTrailFade.Detach(trail, 0.25f);
            if (bubbles) {
                // Unparenting before the delayed destroy lets bubbles already emitted finish their
                // 1.4 s instead of vanishing with this object.
                bubbles.transform.SetParent(null, true);
                Destroy(bubbles.gameObject, 1.4f);
            }
            Destroy(gameObject);
        }
    }
}
