/*
 * Makes two shared materials by copying a bundle material and replacing its texture and tint. It
 * also creates bubble particle systems that emit only through explicit Emit calls. SlamBubbles
 * spawns a detached system, fires a ring of 96 outward bubbles and destroys the system after 1.5
 * seconds. PatrickTrailFade copies a TrailRenderer's current points onto a separate non-emitting
 * trail, which narrows, fades and contracts toward its centroid over the given time. Initialize
 * must succeed before any bubbles are produced.
 */
using System.IO;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>Combat bubble material using the TSSM bubble mask and color.</summary>
    public static class PatrickCombatVfx
    {
        /// <summary>
        /// Null until Initialize finds the source material; CreateBubbles checks it to decide
        /// whether to build anything.
        /// </summary>
        public static Material bubbleMaterial;
        public static Material handMaterial;

        public static void Initialize(AssetBundle bundle)
        {
            Material source = bundle.LoadAsset<Material>("matCartwheelTrail");
            if (!source) { Log.Warning("Patrick: missing particle material for combat bubbles"); return; }
            // The 2x2 size is only initial; LoadImage resizes the texture to the embedded image's
            // dimensions.
            Texture2D mask = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            using (Stream stream = typeof(PatrickCombatVfx).Assembly.GetManifestResourceStream("PatrickMod.TssmCombatBubble.png"))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                mask.LoadImage(memory.ToArray());
            }
            mask.name = "TSSM_partex0_bubble_frame";
            // Clamp stops the mask from repeating at the edges of particle quads.
            mask.wrapMode = TextureWrapMode.Clamp;
            // Use the bundle material as the renderer shader; it also provides the expected vertex
            // attributes. Reuse its original shader/SoftMask keywords, but substitute the TSSM mask.
            bubbleMaterial = new Material(source) { name = "PatrickOriginalCombatBubbles", mainTexture = mask };
            bubbleMaterial.SetColor("_TintColor", new Color(0.65f, 0.8f, 1f, 0.65f));
            // A plain white texture leaves only the tint and vertex colour visible.
            handMaterial = new Material(source) { name = "PatrickHandRibbon", mainTexture = Texture2D.whiteTexture };
            handMaterial.SetColor("_TintColor", new Color(0.4f, 0.35f, 0.8f, 0.35f));
        }

        public static ParticleSystem CreateBubbles(Transform parent)
        {
            // Returns null before Initialize has run, or when it could not find the source
            // material.
            if (!bubbleMaterial) return null;
            GameObject shell = new GameObject("OriginalTssmBubbles");
            shell.transform.SetParent(parent, false);
            ParticleSystem particles = shell.AddComponent<ParticleSystem>();
            // Stopped and cleared before it is configured, because some main module settings, such
            // as duration, cannot be changed while the system is playing.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = particles.main;
            main.playOnAwake = false; main.loop = true; main.duration = 1.2f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.3f);
            // World simulation keeps emitted bubbles where they spawned when the parent moves.
            main.startSpeed = 0f; main.maxParticles = 180; main.simulationSpace = ParticleSystemSimulationSpace.World;
            // With emission and shape off, particles appear only through Emit calls.
            var emission = particles.emission; emission.enabled = false;
            var shape = particles.shape; shape.enabled = false;
            var size = particles.sizeOverLifetime;
            size.enabled = true;
            // Size eases from full size down to 15% over each particle's life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, .15f));
            var color = particles.colorOverLifetime;
            color.enabled = true;
            Gradient gradient = new Gradient();
            // Colour stays white while alpha falls from 0.85 to zero over the lifetime.
            gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, new[] { new GradientAlphaKey(0.85f, 0f), new GradientAlphaKey(0f, 1f) });
            color.color = gradient;
            particles.GetComponent<ParticleSystemRenderer>().sharedMaterial = bubbleMaterial;
            // With emission off, playing only runs the simulation for particles emitted later.
            particles.Play();
            return particles;
        }

        public static void SlamBubbles(Vector3 center, float radius)
        {
            // A null parent leaves the system at the scene root, so it is moved to the centre
            // explicitly.
            ParticleSystem particles = CreateBubbles(null);
            if (!particles) return;
            particles.transform.position = center;
            for (int i = 0; i < 96; i++)
            {
                // Evenly spaced angles with a small jitter; for example, i = 24 gives a quarter
                // turn, pi/2 radians, plus up to 0.1 either way.
                float angle = i * Mathf.PI * 2f / 96f + Random.Range(-0.1f, 0.1f);
                Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                particles.Emit(new ParticleSystem.EmitParams
                {
                    position = center + direction * Random.Range(0.1f, 0.6f) + Vector3.up * 0.12f,
                    velocity = direction * Random.Range(radius * 0.65f, radius) + Vector3.up * Random.Range(0.15f, 0.8f),
                    startSize = Random.Range(0.13f, 0.34f)
                }, 1);
            }
            // 1.5 seconds exceeds the 1.2 second maximum lifetime, so every bubble finishes before
            // the system is destroyed.
            Object.Destroy(particles.gameObject, 1.5f);
        }
    }

    /// <summary>
    /// Keeps an already-emitted trail available for an independent fade after its source object is
    /// destroyed.
    /// </summary>
    public class PatrickTrailFade : MonoBehaviour
    {
        private TrailRenderer trail;
        /// <summary>
        /// World-space snapshot of the source trail's points, reused every frame as the full-size
        /// shape.
        /// </summary>
        private Vector3[] points;
        /// <summary>
        /// Centroid of the snapshot, which the trail contracts toward.
        /// </summary>
        private Vector3 center;
        private float age, width;
        private Color startColor, endColor;
        private float lifetime;

        /// <summary>
        /// Trails with fewer than two points are ignored. The copy takes the source's appearance
        /// settings and receives the snapshot positions afterwards.
        /// </summary>
        public static void Detach(TrailRenderer source, float seconds = 0.5f)
        {
            if (!source || source.positionCount < 2) return;
            GameObject shell = new GameObject("PatrickDetachedTrail");
            shell.transform.SetParent(null, true);
            shell.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            TrailRenderer copy = shell.AddComponent<TrailRenderer>();
            copy.sharedMaterials = source.sharedMaterials;
            copy.widthCurve = source.widthCurve; copy.widthMultiplier = source.widthMultiplier;
            copy.colorGradient = source.colorGradient; copy.alignment = source.alignment;
            copy.textureMode = source.textureMode; copy.numCapVertices = source.numCapVertices;
            copy.numCornerVertices = source.numCornerVertices; copy.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            copy.receiveShadows = false;
            Vector3[] snapshot = new Vector3[source.positionCount];
            source.GetPositions(snapshot);
            // Freeze the actual emitted points on a non-emitting copy.
            copy.Clear();
            // The trail time is slightly longer than the fade, so the added points do not expire
            // while Update is still shrinking them.
            copy.time = seconds + 0.1f;
            copy.emitting = false;
            copy.AddPositions(snapshot);
            PatrickTrailFade controller = shell.AddComponent<PatrickTrailFade>();
            controller.trail = copy; controller.points = snapshot;
            controller.width = source.widthMultiplier; controller.startColor = source.startColor; controller.endColor = source.endColor;
            // The average of the snapshot points; the earlier positionCount check guarantees a
            // nonzero divisor.
            foreach (Vector3 point in snapshot) controller.center += point;
            controller.center /= snapshot.Length;
            controller.lifetime = seconds;
            // A fallback destruction 0.1 seconds after the fade ends, which also covers the case
            // where Update never runs.
            Destroy(shell, seconds + 0.1f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Ends the effect when the fade time has elapsed or the trail is gone.
            if (!trail || age >= lifetime) { Destroy(gameObject); return; }
            // amount falls from 1 to 0 with smoothstep easing; for example, halfway through (0.5)
            // it gives 0.5, and at a quarter it gives about 0.84.
            float amount = 1f - Mathf.SmoothStep(0f, 1f, age / lifetime);
            trail.widthMultiplier = width * amount;
            Color start = startColor, end = endColor;
            start.a *= amount; end.a *= amount;
            trail.startColor = start; trail.endColor = end;
            // Shrink toward the geometric centre rather than leaving a frozen planar slice.
            trail.Clear();
            // Rebuilds the points every frame, moving each toward the centre by the same factor
            // that scales the width and alpha.
            for (int i = 0; i < points.Length; i++) trail.AddPosition(Vector3.Lerp(center, points[i], amount));
        }
    }
}
