/*
 * Extends the default character state with sounds: jump and double-jump effects, an "ouch" line on
 * sudden health loss, and a celebration line on level-up. All three work by comparing current
 * values against ones remembered from the previous call.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class PatrickMain : GenericCharacterMain
    {
        /// <summary>
        /// A loss of more than 2% of full health in one tick counts as a hit, e.g. more than 10
        /// when full health is 500.
        /// </summary>
        private const float OuchHealthFraction = 0.02f;
        private const float OuchCooldown = 0.25f;

        /// <summary>
        /// A value of -1 marks that no health has been read yet, so no "ouch" plays before the
        /// first reading.
        /// </summary>
        private float lastHealth = -1f;
        private float ouchTimer;
        private uint lastLevel;

        public override void OnEnter()
        {
            base.OnEnter();
            if (healthComponent)
            {
                lastHealth = healthComponent.health;
            }
            if (characterBody)
            {
                lastLevel = (uint)characterBody.level;
            }
        }

        public override void ProcessJump()
        {
            // Jump count is compared before and after the base call to tell whether a jump
            // actually happened; a count of 0 before means a ground jump, anything higher a double
            // jump.
            int jumpsBefore = characterMotor ? characterMotor.jumpCount : 0;

            base.ProcessJump();

            if (characterMotor && characterMotor.jumpCount > jumpsBefore)
            {
                Util.PlaySound(jumpsBefore == 0 ? "Play_Patrick_Jump" : "Play_Patrick_DoubleJump", gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            ouchTimer -= Time.fixedDeltaTime;

            if (healthComponent && healthComponent.alive)
            {
                float health = healthComponent.health;
                // Healing makes the loss negative, so it never triggers the line.
                float loss = lastHealth - health;
                if (lastHealth > 0f && loss > healthComponent.fullHealth * OuchHealthFraction && ouchTimer <= 0f)
                {
                    ouchTimer = OuchCooldown;
                    PatrickVoice.TryPlayRandom(gameObject, PatrickAssets.VoiceOuch);
                }
                lastHealth = health;
            }

            if (characterBody && (uint)characterBody.level > lastLevel)
            {
                // A lastLevel of 0 means no level was recorded yet, so the first increase is only
                // stored, without a voice line.
                if (lastLevel > 0)
                {
                    PatrickVoice.TryPlayRandom(gameObject, PatrickAssets.VoiceCelebrate);
                }
                lastLevel = (uint)characterBody.level;
            }
        }
    }
}
