/*
 * Places item displays on the model and draws a ring burst effect. For a display, Settings first
 * adjusts width, facing and outward direction by the lowercased item key. AutoRotation then rolls
 * thin meshes so they lie along the face. Fit turns the prefab's combined renderer bounds from
 * BoundsOf into a uniform scale and offset. Fit computes its support from whatever rotation it
 * receives, so passing it the auto-rotated value keeps the offset consistent with the final
 * facing. The effect component builds three ring meshes in Start and rebuilds them every frame
 * from its age and the effect data scale.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// Positioning maths for item displays on the character model.
    ///
    /// A display is placed on an anchor with a known outward direction. The model's mesh bounds give
    /// a uniform scale (by longest dimension) and the shift that lands the model flat on that face.
    /// Thin items are rolled so their long axis runs along the face instead of poking out. Item-specific
    /// widths and orientations are declared in <see cref="Settings"/>; position and fit are computed.
    /// </summary>
    public static class PatrickItemDisplayFit
    {
        /// <summary>
        /// Item-specific placement: how wide an item should read as (metres on the display), which way off
        /// the anchor it should sit, and the starting orientation.
        /// </summary>
        public static void Settings(string anchor, string key, ref Vector3 outward, ref float width, ref Quaternion rotation)
        {
            // Matching ignores case, and a key that matches no rule leaves width, outward and
            // rotation exactly as they were passed in.
            string itemKey = key.ToLowerInvariant();
            // Syringe keys also contain "ring", so they are excluded here and get their width from
            // the syringe branch further down.
            bool isRing = itemKey.Contains("ring") && !itemKey.Contains("syringe");
            if (isRing) width = 0.17f;
            if (itemKey == "critdamage" || itemKey == "nearbydamagebonus") width = 0.2f;
            if (itemKey.Contains("pearl")) width = 0.12f;
            if (itemKey == "jetpack" || itemKey == "lunarwings") width = 0.65f;
            if (itemKey == "stunchanceonhit") width = 0.22f;
            // At most one branch of this chain applies, and it runs after the plain ifs above, so
            // its width replaces any width they set.
            if (itemKey.Contains("critglasses") || itemKey.Contains("glasses"))
            {
                width = 0.43f;
                rotation = Quaternion.identity;
            }
            else if (itemKey.Contains("feather"))
            {
                width = 0.35f;
                rotation = Quaternion.identity;
            }
            else if (itemKey.Contains("alienhead"))
            {
                width = 0.23f;
                rotation = Quaternion.identity;
            }
            else if (itemKey.Contains("armorplate"))
            {
                // Face-on to the chest panel.
                width = 0.38f;
                rotation = Quaternion.Euler(90f, 0f, 0f);
            }
            else if (itemKey == "bear")
            {
                width = 0.3f;
                rotation = Quaternion.identity;
            }
            else if (itemKey == "missile")
            {
                width = 0.65f;
                // Changing outward here makes Fit shift the launcher off the anchor's up direction
                // instead of the direction the caller supplied.
                outward = Vector3.up;
                rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            else if (itemKey.Contains("syringe"))
            {
                width = 0.25f;
                rotation = Quaternion.Euler(-70f, 0f, 0f);
            }
            else if (itemKey.Contains("bleedonhit"))
            {
                width = 0.25f;
                rotation = Quaternion.Euler(80f, 0f, 0f);
            }
            else if (itemKey.Contains("medkit"))
            {
                // Rolled to the side matching the hand it is held in.
                width = 0.26f;
                // An anchor name ending in "L" gets a +90 degree roll, and any other anchor gets
                // -90.
                rotation = Quaternion.Euler(0f, 0f, anchor.EndsWith("L") ? 90f : -90f);
            }
            else if (itemKey == "hoof")
            {
                width = 0.22f;
                rotation = Quaternion.Euler(90f, 0f, 0f);
                outward = Vector3.forward;
            }
        }

        /// <summary>
        /// Rolls a prefab so that its mesh spans the face being worn on rather than poking straight off it.
        /// For an item whose bounds are long along one axis and thin along another, the thinnest axis
        /// is turned towards <paramref name="outward"/>. Items with roughly even proportions are left alone.
        /// </summary>
        public static Quaternion AutoRotation(GameObject prefab, Quaternion rotation, Vector3 outward)
        {
            Vector3 size = BoundsOf(prefab).size;
            float[] dims = { size.x, size.y, size.z };
            int shortest = 0, longest = 0;
            for (int i = 1; i < 3; i++)
            {
                // The comparisons are strict, so ties keep the lower axis index, and a cube leaves
                // both at 0 with a ratio of 1 and no roll.
                if (dims[i] < dims[shortest]) shortest = i;
                if (dims[i] > dims[longest])  longest = i;
            }

            // For example, size (1, 0.2, 0.5) gives shortest y, longest x and a ratio of 0.2, so
            // the item is rolled, while (1, 0.5, 0.8) gives 0.5 and is left alone. The 0.0001
            // guard stops an empty prefab with zero bounds from dividing by zero.
            if (dims[longest] > 0.0001f && dims[shortest] / dims[longest] < 0.32f)
            {
                Quaternion toOutward = rotation;
                // This is the local axis of the thinnest dimension, carried into the display frame
                // by the current rotation.
                Vector3 alongFront = shortest == 1 ? Vector3.up : (shortest == 0 ? Vector3.right : Vector3.forward);
                Vector3 across = toOutward * alongFront;
                if (Vector3.Dot(across, outward) < 0f) across = -across;  // fold the smallest way round: no 180s
                // Pre-multiplying applies the correction after the item's own orientation from
                // Settings, so the roll is added on top of it.
                rotation = Quaternion.FromToRotation(across, outward) * rotation;
            }
            return rotation;
        }

        /// <summary>
        /// Union of every renderer's own mesh bounds, mapped into `prefab`'s local space corner by
        /// corner. Unlike `Renderer.localBounds` this tracks each renderer's transform, which is
        /// needed for models assembled out of several pieces and stays correct under any rotation.
        /// </summary>
        public static Bounds BoundsOf(GameObject prefab)
        {
            Bounds bounds = new Bounds();
            bool seeded = false;
            // Passing true includes inactive children, so hidden parts still count toward the
            // size.
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = null;
                // A skinned renderer uses its shared mesh, while any other renderer needs a
                // MeshFilter, and a renderer with neither is skipped.
                if (renderer is SkinnedMeshRenderer skinned) mesh = skinned.sharedMesh;
                else
                {
                    MeshFilter filter = renderer.GetComponent<MeshFilter>();
                    if (filter) mesh = filter.sharedMesh;
                }
                if (!mesh) continue;

                Bounds local = mesh.bounds;
                // This maps renderer-local points through world space back into prefab-local
                // space, so the prefab's own position, rotation and scale drop out.
                Matrix4x4 toPrefab = prefab.transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
                for (int corner = 0; corner < 8; corner++)
                {
                    // Bits 0, 1 and 2 of the corner index pick the sign on x, y and z, enumerating
                    // all eight box corners; for example, corner 5 (binary 101) is (+x, -y, +z).
                    Vector3 point = local.center + Vector3.Scale(local.extents,
                        new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
                    Vector3 mapped = toPrefab.MultiplyPoint3x4(point);
                    // The first corner seeds the box, because growing the default Bounds would
                    // always include the origin.
                    if (!seeded) { bounds = new Bounds(mapped, Vector3.zero); seeded = true; }
                    else bounds.Encapsulate(mapped);
                }
            }
            // When no meshes are found this is the default zero-sized box at the origin, which Fit
            // treats as having no size.
            return bounds;
        }

        /// <summary>
        /// Uniform scale and position putting `prefab`, oriented by `rotation`, flat on the item's
        /// own side of the origin. The shift slides the rotated mesh centre along `outward`
        /// until its support matches its own extents.
        /// </summary>
        public static void Fit(GameObject prefab, Quaternion rotation, Vector3 outward, float width,
            out Vector3 position, out Vector3 scale)
        {
            Bounds bounds = BoundsOf(prefab);
            float longest = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
            // For example, a longest side of 2 and a width of 0.5 give 0.25, and a prefab with no
            // measurable size falls back to 0.2.
            float scaleFactor = longest > 0.0001f ? width / longest : 0.2f;
            scale = Vector3.one * scaleFactor;
            // Glasses are flattened along their depth.
            if (prefab.name.ToLowerInvariant().Contains("glasses")) scale.z *= 0.3f;
            // These are the half-sizes after scaling, still in the prefab's own axes.
            Vector3 scaledExtents = Vector3.Scale(bounds.extents, scale);
            // This is the support of the rotated box along outward: each rotated axis adds its
            // half-size weighted by how far it points along outward, giving the box's
            // half-thickness in that direction.
            float support = Mathf.Abs(Vector3.Dot(outward, rotation * Vector3.right)) * scaledExtents.x
                          + Mathf.Abs(Vector3.Dot(outward, rotation * Vector3.up))    * scaledExtents.y
                          + Mathf.Abs(Vector3.Dot(outward, rotation * Vector3.forward)) * scaledExtents.z;
            // Subtracting the rotated, scaled centre puts the box centre at support - 0.015 along
            // outward, so the near face sinks 0.015 into the surface. For example, outward up,
            // identity rotation, a scaled half-size y of 0.05 and a centre y of 0.02 give a
            // position y of 0.015 and a box spanning y -0.015 to 0.085.
            position = outward * (support - 0.015f) - rotation * Vector3.Scale(bounds.center, scale);
            if (prefab.name.ToLowerInvariant().Contains("missilelauncher")) position += new Vector3(0.06f, -0.43f, 0f);
        }
    }

    /// <summary>
    /// A ground burst of three rings that widen, lift and fade out with age. `scale` is taken from
    /// the effect data's scale divided by seven.
    /// </summary>
    public class PatrickOriginalFlopEffect : MonoBehaviour
    {
        /// <summary>
        /// Entry i of these arrays describes ring i: seconds until it vanishes, starting radius,
        /// radius gained over its life, and skirt height. All of them are multiplied by scale.
        /// </summary>
        private readonly float[] lifetimes = { 1f, 1.5f, 2f };
        private readonly float[] radii = { 0.5f, 0.75f, 1f };
        private readonly float[] growth = { 4f, 5f, 6f };
        private readonly float[] heights = { 0.5f, 0.375f, 0.25f };
        private readonly Mesh[] meshes = new Mesh[3];
        private readonly MeshRenderer[] renderers = new MeshRenderer[3];
        /// <summary>
        /// This counts seconds since enable, and OnEnable resets it so a reused object replays from
        /// the start.
        /// </summary>
        private float age;
        private float scale = 1f;

        private void OnEnable()
        {
            age = 0f;
        }

        /// <summary>
        /// Shadows are off for the effect's renderers.
        /// </summary>
        private static void DisableShadows(MeshRenderer renderer)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        private void Start()
        {
            EffectComponent effectComponent = GetComponent<EffectComponent>();
            if (effectComponent && effectComponent.effectData != null)
                scale = Mathf.Max(0.1f, effectComponent.effectData.scale) / 7f;

            // The material is read before the renderer is hidden and serves as the template for
            // every ring material.
            Material plateMaterial = GetComponent<MeshRenderer>().sharedMaterial;
            DisableShadows(GetComponent<MeshRenderer>());
            GetComponent<MeshRenderer>().enabled = false; // the rings replace the original mesh

            for (int i = 0; i < 3; i++)
            {
                GameObject ring = new GameObject("OriginalPatrickRing" + i);
                ring.transform.SetParent(transform, false);
                // The meshes and material copies made here belong to this component and are freed
                // in OnDestroy.
                meshes[i] = new Mesh();
                ring.AddComponent<MeshFilter>().sharedMesh = meshes[i];
                renderers[i] = ring.AddComponent<MeshRenderer>();
                DisableShadows(renderers[i]);
                renderers[i].sharedMaterial = new Material(plateMaterial); // a private alpha each
            }

            // Building the rings now lets them show before the first Update runs.
            UpdateRings();
        }

        private void Update()
        {
            // Scale is re-read every frame, so a change to the effect data after spawn resizes the
            // rings at once.
            EffectComponent effectComponent = GetComponent<EffectComponent>();
            if (effectComponent && effectComponent.effectData != null)
                scale = Mathf.Max(0.1f, effectComponent.effectData.scale) / 7f;

            age += Time.deltaTime;
            UpdateRings();
        }

        private void UpdateRings()
        {
            for (int index = 0; index < 3; index++)
            {
                // This skips any ring whose mesh is not there, such as before Start has built it.
                if (!meshes[index]) continue;
                float progress = Mathf.Clamp01(age / lifetimes[index]);
                // Ring 0 is hidden after 1 second, ring 1 after 1.5 and ring 2 after 2, whatever
                // the scale.
                renderers[index].enabled = progress < 1f;

                // A skirt of two circles: the inner one held at the ground, the outer one raised
                // at an angle that lowers from vertical to flat as the ring ages.
                float currentRadius = (radii[index] + growth[index] * progress) * scale;
                // Height halves over the ring's life, while climb goes from pi/2 with the outer
                // edge straight up to 0 with it flat. For example, ring 0 at progress 0.5 and
                // scale 1 has radius 2.5, height 0.375 and climb pi/4, putting the outer circle at
                // a radius of about 2.77 and a y of about 0.35.
                float currentHeight = heights[index] * (1f - progress * 0.5f) * scale;
                float climb = Mathf.PI / 2f * (1f - progress);
                // There are 33 vertex pairs because the seam pair is repeated, so the last segment
                // ends at the strip's final u instead of wrapping back to 0.
                Vector3[] vertices = new Vector3[(32 + 1) * 2];
                Vector2[] uvs = new Vector2[vertices.Length];
                int[] triangles = new int[32 * 6];
                for (int i = 0; i <= 32; i++)
                {
                    float angle = i * Mathf.PI * 2f / 32f;
                    Vector3 outer = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                    // The inner circle sits 0.08 above the local origin.
                    vertices[i * 2] = outer * currentRadius + Vector3.up * 0.08f;
                    vertices[i * 2 + 1] = outer * (currentRadius + Mathf.Cos(climb) * currentHeight)
                        + Vector3.up * (0.08f + Mathf.Sin(climb) * currentHeight);
                    // u repeats 3, 2 and 1 times around rings 0, 1 and 2, and v is 0 on the inner
                    // edge and 1 on the outer.
                    uvs[i * 2] = new Vector2(i / 32f * (3 - index), 0f);
                    uvs[i * 2 + 1] = new Vector2(i / 32f * (3 - index), 1f);
                    if (i < 32)
                    {
                        int quad = i * 6;
                        int t = i * 2;
                        // Each segment gets two triangles joining pair i to pair i+1.
                        triangles[quad] = t;     triangles[quad + 1] = t + 1; triangles[quad + 2] = t + 2;
                        triangles[quad + 3] = t + 1; triangles[quad + 4] = t + 3; triangles[quad + 5] = t + 2;
                    }
                }
                // Clearing first means the new triangles are checked against the new vertex array
                // rather than the old one.
                meshes[index].Clear();
                meshes[index].vertices = vertices;
                meshes[index].uv = uvs;
                meshes[index].triangles = triangles;
                meshes[index].RecalculateBounds();
                // Dark colour per ring, fading out with age.
                Color color = new Color(0.19607843f, 0.19607843f, (200f - index * 50f) / 255f, 1f - progress);
                // This writes to the ring's own material copy, so alpha changes never reach the
                // original plate material.
                renderers[index].sharedMaterial.SetColor("_Color", color);
            }
        }

        private static void Release(UnityEngine.Object item)
        {
            // Destroy cannot be used outside play mode, so teardown in the editor uses
            // DestroyImmediate.
            if (Application.isPlaying) Destroy(item);
            else DestroyImmediate(item);
        }

        private void OnDestroy()
        {
            for (int index = 0; index < 3; index++)
            {
                if (meshes[index]) Release(meshes[index]);
                // Only the per-ring copies are released here, and the plate material read in Start
                // is never destroyed by this method.
                if (renderers[index] && renderers[index].sharedMaterial) Release(renderers[index].sharedMaterial);
            }
        }
    }
}
