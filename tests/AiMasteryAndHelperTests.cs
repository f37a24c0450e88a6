/*
 * Drives whole games through Host and Game to check how the AI-controlled Wisadel picks attacks
 * and moves by distance, when the mastery unlocks, how long timed skill states last and when a
 * deferred asset load completes. Each test calls Host.Start before spawning anything, and tests
 * with a second setup call it again first. Time passes through Game.Tick, given in seconds, or
 * Game.Step, given in frames. The Run helper steps the Weapon state machine a frame at a time
 * until the state it was handed is replaced, then reports that state's age.
 */
using System.Linq;
using EntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using WisadelMod.Modules.BaseStates;
using WisadelMod.Survivors.Wisadel;
using Xunit;

namespace WisadelMod.Tests
{
    public class AiMasteryAndHelperTests
    {
        [Fact]
        public void AiWisadelBombsThenHoldsDoubleTapInRangeAndPlacesARevenantFarther()
        {
            Host.Start();
            CharacterBody player = Host.Player();
            Game.SpawnAi("WisadelMonsterMaster", new Vector3(0f, 0f, 12f));
            Game.Tick(1.5f);
            Assert.Equal(1, Host.Count("projectile WisadelBomb"));
            Assert.True(Host.Count("projectile WisadelProjectile") >= 4);
            Assert.True(player.healthComponent.health < 110f);
            Assert.Empty(Host.Revenants());

            // The second setup starts her at 25 units instead of 12, and within half a second a
            // revenant must appear where the closer start produced none.
            Host.Start();
            Host.Player();
            Game.SpawnAi("WisadelMonsterMaster", new Vector3(0f, 0f, 25f));
            Game.Tick(0.5f);
            Assert.NotEmpty(Host.Revenants());
            Assert.All(Host.Revenants(), revenant => Assert.Equal(TeamIndex.Monster, revenant.teamComponent.teamIndex));
        }

        [Fact]
        public void AiWisadelChasesATargetThatEverySkillDriverRejects()
        {
            Host.Start();
            Host.Player();
            CharacterBody ai = Game.SpawnAi("WisadelMonsterMaster", new Vector3(0f, 0f, 40f)).GetBody();
            Game.Tick(1f);

            Assert.True(ai.transform.position.z < 35f);
            Assert.Equal(0, Host.Count("projectile"));

            // Closer than 15 units with no skill ready, she backs away.
            Host.Start();
            Host.Player();
            ai = Game.SpawnAi("WisadelMonsterMaster", new Vector3(0f, 0f, 5f)).GetBody();
            Game.Step(1);
            // One frame passes first so she is fully set up; emptying secondary and special stock
            // then leaves no skill ready, so only movement can take her from z 5 to beyond 6.
            ai.skillLocator.secondary.stock = ai.skillLocator.special.stock = 0;
            Game.Tick(1f);
            Assert.True(ai.transform.position.z > 6f);
        }

        [Fact]
        public void MasteryUnlocksOnAWinOrObliterationAsWisadelOnMonsoonOnly()
        {
            Host.Start();
            Assert.Equal("Wisadel: Mastery", Language.GetString("ACHIEVEMENT_DORNEVAN_WISADEL_MASTERYACHIEVEMENT_NAME"));
            Game.SpawnPlayer("CommandoBody", Vector3.zero);
            // The Commando run never counts, and after Host.Player only the ending and the second
            // argument vary, so each failing call isolates one condition before the MainEnding
            // with 3 unlocks.
            Game.EndRun(RoR2Content.GameEndings.MainEnding, 3);
            Host.Player();
            Game.EndRun(RoR2Content.GameEndings.MainEnding, 2);
            Game.EndRun(RoR2Content.GameEndings.StandardLoss, 3);
            Assert.Empty(Game.unlocked);

            Game.EndRun(RoR2Content.GameEndings.MainEnding, 3);
            Assert.Equal("DORNEVAN_WISADEL_masteryUnlockable", Game.unlocked.Single());

            Host.Start();
            Host.Player();
            Game.EndRun(RoR2Content.GameEndings.ObliterationEnding, 3);
            Assert.Equal("DORNEVAN_WISADEL_masteryUnlockable", Game.unlocked.Single());
        }

        /// <summary>
        /// Runs the state on her Weapon machine; its age when the machine leaves it.
        /// </summary>
        private static float Run(CharacterBody wisadel, EntityState state)
        {
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(wisadel.gameObject, "Weapon");
            weapon.SetNextState(state);
            // The do-while steps at least once, so a state that ends in its first frame still
            // returns; the Idle check shows the machine went back to rest rather than to another
            // state.
            do Game.Step(1); while (weapon.state == state);
            Assert.IsType<Idle>(weapon.state);
            return state.fixedAge;
        }

        [Fact]
        public void TimedSkillStatesLastTheirDurationOverAttackSpeed()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            // The upper bounds allow one 0.02 s frame of overshoot; after ten BoostAttackSpeed
            // items the expected 0.75 s is 1.5 s halved, i.e. attack speed doubled.
            Assert.InRange(Run(wisadel, new ExampleTimedSkillState()), 1.5f, 1.52f);
            Assert.InRange(Run(wisadel, new ExampleDelayedSkillState()), 1.5f, 1.52f);

            wisadel.master.inventory.GiveItemPermanent(RoR2Content.Items.BoostAttackSpeed, 10);
            Game.Step(1);
            Assert.InRange(Run(wisadel, new ExampleTimedSkillState()), 0.75f, 0.77f);
        }

        private class Probe : BaseTimedSkillState
        {
            public override float TimedBaseDuration => 1f;
            public override float TimedBaseCastStartPercentTime => 0.2f;
            public override float TimedBaseCastEndPercentTime => 0.6f;
            public float enteredAt, exitedAt;
            public int enters, ticks, exits;

            protected override void OnCastEnter()
            {
                enters++;
                enteredAt = fixedAge;
            }

            protected override void OnCastFixedUpdate() => ticks++;

            protected override void OnCastExit()
            {
                exits++;
                exitedAt = fixedAge;
            }
        }

        [Fact]
        public void ATimedSkillStateCastsOnceInItsWindow()
        {
            Host.Start();
            var probe = new Probe();
            Run(Host.Player(), probe);

            Assert.Equal(1, probe.enters);
            Assert.Equal(1, probe.exits);
            Assert.InRange(probe.enteredAt, 0.2f, 0.22f);
            Assert.InRange(probe.exitedAt, 0.6f, 0.62f);
            // The cast window runs from 0.2 to 0.6 of a 1 s duration, 0.4 s, which at 0.02 s per
            // frame is 20 fixed updates.
            Assert.Equal(20, probe.ticks);
        }

        [Fact]
        public void LoadHandsTheCallbackTheGamesAssetWhenTheLoadCompletes()
        {
            Host.Start();
            GameObject loaded = null;
            WisadelSurvivor.Load<GameObject>("RoR2/Base/Engi/EngiTurretBody.prefab", asset => loaded = asset);
            // Still null right after the call, so the callback is not run synchronously; a single
            // frame is enough for it to arrive.
            Assert.Null(loaded);
            Game.Step(1);

            Assert.Equal("EngiTurretBody", loaded.name);
        }
    }
}
