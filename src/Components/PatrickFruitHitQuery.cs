/*
 * Finds the nearest collider along a swept sphere that a caller-supplied filter does not reject.
 */
using System;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components {
    public static class PatrickFruitHitQuery {
        public static Collider FirstHit(Vector3 start, Vector3 delta, float radius, int mask, Func<Collider, bool> ignore) {
            // A near-zero step has no direction to cast along, so it reports no hit.
            if (delta.sqrMagnitude < 0.000001f) {
                return null;
            }
            var hits = Physics.SphereCastAll(start, radius, delta.normalized, delta.magnitude, mask, QueryTriggerInteraction.Collide);
            // SphereCastAll does not return hits in order, so they are sorted by distance before
            // the first accepted collider is picked.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits) {
                if (ignore == null || !ignore(hit.collider)) {
                    return hit.collider;
                }
            }
            return null;
        }
    }
}
