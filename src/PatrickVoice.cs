/*
 * Keeps one busy-until time per body in a component added on first call, and refuses any line that
 * would start before that time.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick
{
    // Voice line playback for a Patrick body: a line plays only when the previous one has
    // finished, so lines never overlap. The body stays "voice busy" for the full line length.
    public class PatrickVoice : MonoBehaviour
    {
        private float busyUntil;

        public static bool TryPlay(GameObject body, PatrickAssets.VoiceLine line)
        {
            if (!body) return false;
            var v = body.GetComponent<PatrickVoice>() ?? body.AddComponent<PatrickVoice>();
            // A refused line is dropped, not queued.
            if (Time.time < v.busyUntil) return false;
            // At Time.time 10 with a 2.5 s line, the body is busy until 12.5.
            v.busyUntil = Time.time + line.length;
            Util.PlaySound(line.eventName, body);
            return true;
        }

        public static bool TryPlayRandom(GameObject body, PatrickAssets.VoiceLine[] lines)
        {
            // An empty array returns false, and only one random pick is tried, with no retry.
            return lines.Length > 0 && TryPlay(body, lines[Random.Range(0, lines.Length)]);
        }
    }
}
