/*
 * Replaces the generic death with a full-body "die" crossfade and a Patrick voice line in place of
 * the default death sound.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick;
using RoR2;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class PatrickDeath : GenericCharacterDeath
    {
        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            PlayCrossfade("FullBody, Override", "die", crossfadeDuration);
        }

        public override void PlayDeathSound()
        {
            PatrickVoice.TryPlay(gameObject, PatrickAssets.VoiceDeath);
        }
    }
}
