/*
 * Exercises the Explosive Dawn special through scripted input: each test resets the scene with
 * Host.Start, spawns Wis'adel, then drives presses, aiming and time through Game. It reads the
 * outcome from her skill slots, the first AI driver on a Revenant's master, her Wings particles
 * and Game.log lines. Log lines are counted by prefix, so a count also takes in any longer line
 * that begins the same way.
 */
using System.Linq;
using RoR2;
using RoR2.CharacterAI;
using StandIn;
using UnityEngine;
using WisadelMod.Survivors.Wisadel;
using WisadelMod.Survivors.Wisadel.SkillStates;
using Xunit;

namespace WisadelMod.Tests
{
    public class DawnTests
    {
        /// <summary>
        /// True only while every particle system under the model's Wings child is playing.
        /// </summary>
        private static bool WingsPlaying(CharacterBody wisadel) =>
            wisadel.modelLocator.modelChildLocator.FindChild("Wings").GetComponentsInChildren<ParticleSystem>().All(p => p.isPlaying);

        /// <summary>
        /// Reads the enabled flag of the first AISkillDriver on the Revenant's master; the first
        /// test expects Dawn to switch it off and leaving Dawn to switch it back on.
        /// </summary>
        private static bool FiresOnItsOwn(CharacterBody revenant) => revenant.master.GetComponents<AISkillDriver>()[0].enabled;

        [Fact]
        public void ExplosiveDawnOverridesTheSkillsUntilTheSpecialIsPressedAgain()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            // Two Revenants are placed, using both secondary stocks, and ten seconds pass before
            // Dawn starts.
            Host.Place(3f, 3f);
            Host.Place(-3f, 3f);
            Game.Tick(10f);
            SkillLocator skills = wisadel.skillLocator;
            CharacterBody revenant = Host.Revenants()[0];
            Assert.True(FiresOnItsOwn(revenant));

            Game.Press(SkillSlot.Special);
            // The second press comes inside Dawn's first half second, so the checks below expect
            // Dawn to stay on rather than toggle off.
            Game.Press(SkillSlot.Special);

            Assert.Equal("WisadelBlitz", skills.primary.skillDef.skillName);
            Assert.Equal(5, skills.primary.stock);
            Assert.Same(WisadelStaticValues.secondaryOverride, skills.secondary.skillDef);
            Assert.Equal(1, skills.secondary.stock);
            // Expected to read just past the ten seconds ticked after placing, plus the few frames
            // of the presses.
            Assert.InRange(skills.secondary.rechargeStopwatch, 10f, 10.3f);
            Assert.Equal(typeof(BlitzAndWeave), skills.utility.skillDef.activationState.stateType);
            Assert.True(WingsPlaying(wisadel));
            Assert.False(FiresOnItsOwn(revenant));
            // Counted once even though Special was pressed twice.
            Assert.Equal(1, Host.Count("sound Play_DawnEnter"));

            // Forty seconds with no input leave Dawn on and the special stock at zero, so within
            // that span Dawn does not end on a timer.
            Game.Tick(40f);
            Assert.Equal(0, skills.special.stock);
            Assert.Equal("WisadelBlitz", skills.primary.skillDef.skillName);

            Game.Press(SkillSlot.Special);
            // A few frames let the exit complete; afterwards the secondary is back to two stocks
            // and the Revenant's driver is enabled again.
            Game.Step(3);

            Assert.Equal("WisadelDoubleTap", skills.primary.skillDef.skillName);
            Assert.Equal("WisadelShadowOfRevenant", skills.secondary.skillDef.skillName);
            Assert.Equal(2, skills.secondary.stock);
            Assert.Equal(0, skills.special.stock);
            Assert.False(WingsPlaying(wisadel));
            Assert.True(FiresOnItsOwn(revenant));
            Assert.Equal(1, Host.Count("sound Play_DawnExit"));
        }

        [Fact]
        public void ExplosiveDawnEndsAfterTheFifthBlitzButNotOnASpecialPressInItsFirstHalfSecond()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            Game.Aim(new Vector3(0f, 1f, 30f));
            Game.Press(SkillSlot.Special);
            // Ten frames are expected to fall within the first half second, so the press on the
            // next line is ignored.
            Game.Step(10);
            Game.Press(SkillSlot.Special);
            Assert.Equal("WisadelBlitz", wisadel.skillLocator.primary.skillDef.skillName);

            // Four Blitz shots, 2.1 seconds apart, use four of the five primary stocks and leave
            // Dawn running.
            for (int shot = 0; shot < 4; shot++)
            {
                Game.Press(SkillSlot.Primary);
                Game.Tick(2.1f);
            }
            Assert.Equal("WisadelBlitz", wisadel.skillLocator.primary.skillDef.skillName);
            // The fifth shot ends Dawn; three frames later the primary is Double Tap again and the
            // wings have stopped.
            Game.Press(SkillSlot.Primary);
            Game.Step(3);

            Assert.Equal(5, Host.Count("projectile WisadelBlitzProjectile"));
            Assert.Equal("WisadelDoubleTap", wisadel.skillLocator.primary.skillDef.skillName);
            Assert.False(WingsPlaying(wisadel));
        }

        [Fact]
        public void BlitzFiresTheHeavyShotWithEveryRevenantAndDetonatesTheMarksItHits()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            Host.Place(3f, 3f);
            Game.Tick(0.1f);
            // Clearing the log after placement keeps only lines from the Blitz sequence for the
            // counts below.
            Game.log.Clear();
            Game.Press(SkillSlot.Special);
            CharacterBody first = Host.Monster(0f, 30f);
            CharacterBody second = Host.Monster(3f, 30f);
            Game.Aim(new Vector3(0f, 1f, 30f));
            Game.Press(SkillSlot.Primary);
            Game.Tick(1f);

            string shot = Game.log.Single(line => line.StartsWith("projectile WisadelBlitzProjectile"));
            // The spawn point is a fixed offset from Wis'adel at the origin, and the shot is
            // expected to carry 180 damage.
            Assert.StartsWith("projectile WisadelBlitzProjectile from (0.3, 1.5, 0.6)", shot);
            Assert.EndsWith("for 180", shot);
            // Firing pushes her back past z = -1, away from the aim at z = 30.
            Assert.True(wisadel.transform.position.z < -1f);
            // With one Revenant placed there is one blitz beam, one 64-damage hit and one large
            // detonation; both monsters, three units apart, are expected to die.
            Assert.Equal(1, Host.Count("effect RevBeamBlitzEffect"));
            Assert.Equal(1, Host.Count("damage 64 to CommandoBody"));
            Assert.Equal(1, Host.Count("effect MarkDetonateDawnEffect"));
            Assert.Equal(1, Host.Count("sound Play_DetonateLarge"));
            Assert.False(first.healthComponent.alive);
            Assert.False(second.healthComponent.alive);
        }

        [Fact]
        public void BlitzAndWeaveThrowsThreeBombsOverItsDash()
        {
            Host.Start();
            Host.Player();
            Game.Aim(new Vector3(0f, 1f, 30f));
            Game.Press(SkillSlot.Special);
            Game.Move(0f, 1f);
            Game.Press(SkillSlot.Utility);
            // Fourteen frames into the dash two bombs have been thrown, and twenty more frames
            // bring the third.
            Game.Step(14);
            Assert.Equal(2, Host.Count("projectile WisadelBomb"));
            Game.Step(20);

            Assert.Equal(3, Host.Count("projectile WisadelBomb"));
        }
    }
}
