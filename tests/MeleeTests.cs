/*
 * Drives the host process through Play.Run with the primary skill and checks its printed event
 * lines. It covers hits per swing and the alternating hand, when the hand trails emit, projectile
 * deflection and its config switch, the Macho variant's reflect and its own damage, and friendly
 * projectiles being ignored. Each test builds a semicolon-separated command script and runs it in
 * a fresh process. It then counts or searches the output lines, using After to read only the lines
 * that follow a given status echo.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PatrickMod.Tests
{
    /// <summary>Jobs 4 and 5: Belly Bump and Macho Belly Bump, with their deflect and reflect.</summary>
    public class MeleeTests
    {
        [Fact]
        public void BellyBumpHitsOncePerSwingAndAlternatesTheHand()
        {
            // The second press comes 0.6 s after the first, so two separate swings land on the
            // Lemurian 2 m ahead, and the status then reports swing index 1, the other hand.
            var play = Play.Run("spawn LemurianBody 0 0 2;press primary;wait 0.6;press primary;wait 0.1;status;wait 1");
            Assert.Equal(2, play.Count("sound: Play_Patrick_SpinAttack on PatrickBody"));
            Assert.Equal(2, play.Count("damage: LemurianBody -26.4 ")); // 2.2 x D (12), once per swing
            Assert.Contains("Weapon:BellyBump(swing 1)", play.After("status").First());
        }

        [Fact]
        public void HandTrailsRunOnlyInsideTheHitWindow()
        {
            // Status snapshots fall at 0.04, 0.14, 0.34 and 0.84 s after the press: idle before
            // the hit window, emitting inside it, idle after it, and no trails line at all once
            // the swing is over.
            var play = Play.Run("press primary;wait 0.04;status;wait 0.1;status;wait 0.2;status;wait 0.5;status");
            Assert.Contains("trails: PatrickAttackHandTrail idle, PatrickAttackHandTrail idle", play.After("status", 1).Single(l => l.Contains("trails")));
            Assert.Contains("trails: PatrickAttackHandTrail emitting, PatrickAttackHandTrail emitting", play.After("status", 2).Single(l => l.Contains("trails")));
            Assert.Contains("trails: PatrickAttackHandTrail idle, PatrickAttackHandTrail idle", play.After("status", 3).Single(l => l.Contains("trails")));
            Assert.DoesNotContain(play.After("status", 4), l => l.Contains("trails"));
        }

        [Fact]
        public void BellyBumpDestroysAnEnemyProjectileUnlessTurnedOff()
        {
            // The same script runs twice, once with default settings and once with the deflect
            // setting written as false before the host starts, when the fireball reaches Patrick
            // instead.
            const string shot = "spawn LemurianBody 0 0 14;projectile 0 1 12;wait 0.16;press primary;wait 1";
            var on = Play.Run(shot);
            Assert.Equal(1, on.Count("sound: Play_Patrick_Deflect"));
            Assert.True(on.Has("projectile: LemurianFireball destroyed"));
            Assert.False(on.Has("damage: PatrickBody"), on.ToString());

            var off = Play.Run(shot, (host, config) => File.WriteAllText(Path.Combine(config, PatrickPlugin.MODUID + ".cfg"),
                "[Patrick]\nBelly Bump Deflects Projectiles = false\n"));
            Assert.False(off.Has("Play_Patrick_Deflect"));
            Assert.True(off.Has("damage: PatrickBody"), off.ToString());
        }

        [Fact]
        public void MachoBellyBumpSendsAProjectileBackHarderAndFaster()
        {
            // loadout primary 1 picks the second Primary entry, which is PatrickMachoBellyBump in
            // the registered loadout.
            var play = Play.Run("loadout primary 1;spawn LemurianBody 0 0 14;projectile 0 1 12;wait 0.1;press primary;wait 1.2");
            Assert.True(play.Has("anim: PatrickBody Gesture, Override -> spin_attack_upgrade"));
            Assert.Equal(1, play.Count("sound: Play_Patrick_Deflect"));
            // Back at the Lemurian with max(11, D = 12) damage, on Patrick's team.
            Assert.True(play.Has("blast: r=1 at (0.00, 0.93, 13.40) base 12 team Player"), play.ToString());
            Assert.True(play.Has("damage: LemurianBody -12 "));
            Assert.False(play.Has("damage: PatrickBody"));
        }

        [Fact]
        public void MachoBellyBumpDealsItsOwnDamage()
        {
            var play = Play.Run("loadout primary 1;spawn LemurianBody 0 0 3;press primary;wait 1");
            Assert.True(play.Has("damage: LemurianBody -38.4 "), play.ToString()); // 3.2 x D, reaching 3 m
        }

        [Fact]
        public void OwnAndAlliedProjectilesAreLeftAlone()
        {
            // The last projectile argument names the firer; Patrick's own shot and one fired by a
            // Lemurian spawned as an ally both pass through the swing untouched.
            var own = Play.Run("projectile 0 1 12 PatrickBody;wait 0.16;press primary;wait 1");
            Assert.True(own.Has("projectile: LemurianFireball fired by PatrickBody"));
            Assert.False(own.Has("Play_Patrick_Deflect"), own.ToString());

            var ally = Play.Run("spawn LemurianBody 0 0 14 ally;projectile 0 1 12 LemurianBody;wait 0.16;press primary;wait 1");
            Assert.True(ally.Has("projectile: LemurianFireball fired by LemurianBody"));
            Assert.False(ally.Has("Play_Patrick_Deflect"), ally.ToString());
            Assert.False(ally.Has("damage: PatrickBody"));
        }
    }
}
