/*
 * Checks the base kit and the mark: Double Tap's timing, spread and hits, Bomb and Weave's bomb,
 * dash and invincible window, the mark's single visual, lifetime and ally rule, the chance a hit
 * detonates it, and the fixed secondary stock. Marks are applied directly through
 * WisadelStaticValues.AddMarkTo and hits through Host.Hit, which sets both attacker and inflictor,
 * so these outcomes do not hinge on aiming. The monsters are CommandoBody with 110 health, which
 * the health checks subtract from.
 */
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using WisadelMod.Survivors.Wisadel;
using Xunit;

namespace WisadelMod.Tests
{
    public class SkillTests
    {
        [Fact]
        public void DoubleTapFiresTwoShotsACastAndChainsWhileHeld()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            CharacterBody target = Host.Monster(0f, 15f);
            CharacterBody beside = Host.Monster(2f, 15f);
            CharacterBody away = Host.Monster(4f, 15f);
            Game.Aim(new Vector3(0f, 1f, 15f));
            Game.Hold(SkillSlot.Primary, true);

            var shots = new List<(int frame, string line)>();
            // Stepping one frame at a time and reading only the new log lines tags each projectile
            // with the frame it appeared on.
            for (int frame = 0; frame < 55; frame++)
            {
                int seen = Game.log.Count;
                Game.Step(1);
                shots.AddRange(Game.log.Skip(seen).Where(line => line.StartsWith("projectile WisadelProjectile")).Select(line => (frame, line)));
            }
            Game.Hold(SkillSlot.Primary, false);
            Game.Tick(1f);

            // Fifty-five held frames give two casts of two shots, and the two shots of a cast are
            // five frames apart.
            Assert.Equal(4, shots.Count);
            Assert.Equal(5, shots[1].frame - shots[0].frame);
            Assert.All(shots, shot => Assert.EndsWith("for 18", shot.line));
            // The fourth space-separated token is the spawn x, so the casts alternate their
            // offsets: -0.3 then -0.5, then 0.5 then 0.3.
            Assert.Equal(new[] { "(-0.3,", "(-0.5,", "(0.5,", "(0.3," }, shots.Select(shot => shot.line.Split(' ')[3]));
            // Each of the four 18-damage shots hits both the aimed monster and the one two units
            // beside it, 110 - 72 = 38, but not the one four units away.
            Assert.Equal(110f - 4 * 18f, target.healthComponent.health);
            Assert.Equal(110f - 4 * 18f, beside.healthComponent.health);
            Assert.Equal(110f, away.healthComponent.health);
            Assert.Equal(4, Host.Count("effect BulletHitEffect"));
            // After release the Weapon machine is back in Idle within a second, so the chain stops
            // with the hold.
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(wisadel.gameObject, "Weapon").state);
        }

        [Fact]
        public void BombAndWeaveThrowsAMarkingBombAndDashesForwardAndUpInvincibleForItsFirstHalf()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            CharacterBody target = Host.Monster(0f, 12f);
            Game.Aim(new Vector3(0f, 1f, 12f));
            Game.Move(0f, 1f);
            // Moving forward at the press selects the forward-and-up dash; the move input is
            // cleared right after.
            Game.Press(SkillSlot.Utility);
            Game.Move(0f, 0f);

            Assert.Equal(1, Host.Count("projectile WisadelBomb"));
            Assert.EndsWith("for 66", Game.log.Single(line => line.StartsWith("projectile WisadelBomb")));
            Assert.True(wisadel.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // During the first part of the dash a 50-damage hit leaves health at 110.
            Host.Hit(wisadel, target, 50f);
            Assert.Equal(110f, wisadel.healthComponent.health);

            // Fourteen frames later she has risen and moved forward, the invincibility has ended,
            // and the same hit takes her to 60.
            Game.Step(14);
            Assert.True(wisadel.transform.position.y > 1f && wisadel.transform.position.z > 0.5f);
            Assert.False(wisadel.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Host.Hit(wisadel, target, 50f);
            Assert.Equal(60f, wisadel.healthComponent.health);

            Game.Tick(1f);
            // The 66-damage bomb takes the target from 110 to 44 and leaves one mark with one
            // visual.
            Assert.Equal(44f, target.healthComponent.health);
            Assert.True(Host.Marked(target));
            Assert.Equal(1, Host.MarkVisuals(target));

            // A press straight after throws nothing; after six more seconds a press throws again.
            Game.Press(SkillSlot.Utility);
            Assert.Equal(1, Host.Count("projectile WisadelBomb"));
            Game.Tick(6f);
            Game.Press(SkillSlot.Utility);
            Assert.Equal(2, Host.Count("projectile WisadelBomb"));
        }

        [Fact]
        public void BombAndWeaveBackwardDashesBackWithoutRising()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            Game.Aim(new Vector3(0f, 1f, 12f));
            // Holding backward at the press selects the backward dash, which stays on the ground
            // and ends beyond z = -4.
            Game.Move(0f, -1f);
            Game.Press(SkillSlot.Utility);
            Game.Move(0f, 0f);
            Game.Step(25);

            Assert.Equal(0f, wisadel.transform.position.y);
            Assert.True(wisadel.transform.position.z < -4f);
        }

        [Fact]
        public void AMarkIsOneVisualThatGoesWithTheMarkAndNeverLandsOnAnAlly()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            CharacterBody target = Host.Monster(0f, 10f);

            // The mark is applied twice, ten seconds apart, yet only one visual is attached.
            WisadelStaticValues.AddMarkTo(target, wisadel);
            Game.Tick(10f);
            WisadelStaticValues.AddMarkTo(target, wisadel);
            Game.Step(1);
            Assert.Equal(1, Host.MarkVisuals(target));

            // Still marked 25 seconds after the first application and gone by 30.1 seconds, with
            // its visual removed too.
            Game.Tick(15f);
            Assert.True(Host.Marked(target));
            Game.Tick(5.1f);
            Assert.False(Host.Marked(target));
            Assert.Equal(0, Host.MarkVisuals(target));

            // A mark on Wis'adel from another player's body is refused.
            WisadelStaticValues.AddMarkTo(wisadel, Game.SpawnPlayer("CommandoBody", Vector3.zero));
            Assert.False(Host.Marked(wisadel));
        }

        [Fact]
        public void HittingAMarkedEnemyDetonatesItOnAFifteenPercentRoll()
        {
            // Seed 7 fixes the rolls, so the count below is the same from run to run.
            Host.Start(seed: 7);
            CharacterBody wisadel = Host.Player();
            CharacterBody target = Host.Monster(0f, 10f);
            CharacterBody near = Host.Monster(0f, 14f);
            Game.Step(2);

            int detonations = 0;
            for (int hit = 0; hit < 400; hit++)
            {
                WisadelStaticValues.AddMarkTo(target, wisadel);
                // Each hit starts from a fresh mark and 1000 health; a mark still present after
                // the hit means no detonation.
                target.healthComponent.health = near.healthComponent.health = 1000f;
                Host.Hit(target, wisadel, 1f);
                if (Host.Marked(target)) continue;
                detonations++;
                // A detonation is expected to deal 3 to the monster four units behind the target,
                // taking it from 1000 to 997.
                Assert.Equal(997f, near.healthComponent.health);
            }

            // Fifteen percent of 400 hits is 60 expected detonations, and the range allows 20
            // either side.
            Assert.InRange(detonations, 40, 80);
            Assert.Equal(detonations, Host.Count("sound Play_Detonate"));
            Assert.Equal(detonations, Host.Count("effect MarkDetonateEffect"));

            // A hit from an item proc or orb carries no inflictor, and rolls all the same.
            WisadelStaticValues.AddMarkTo(target, wisadel);
            // At a 15 percent chance per hit, 100 misses in a row come to 0.85^100, about 9e-8,
            // and the fixed seed decides the sequence anyway.
            for (int hit = 0; hit < 100 && Host.Marked(target); hit++)
                target.healthComponent.TakeDamage(new DamageInfo { attacker = wisadel.gameObject, damage = 1f });
            Assert.False(Host.Marked(target));
        }

        [Fact]
        public void AnUnmarkedEnemyOrAHitByAnotherBodyNeverDetonates()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            CharacterBody target = Host.Monster(0f, 10f);
            CharacterBody other = Host.Monster(0f, 20f);
            // Ten thousand health keeps the target alive through all 200 hits.
            target.healthComponent.health = 10000f;

            for (int hit = 0; hit < 100; hit++) Host.Hit(target, wisadel, 1f);
            WisadelStaticValues.AddMarkTo(target, wisadel);
            // These hits come from another monster, so the mark stays and no detonation sound is
            // logged.
            for (int hit = 0; hit < 100; hit++) Host.Hit(target, other, 1f);

            Assert.True(Host.Marked(target));
            Assert.Equal(0, Host.Count("sound Play_Detonate"));
        }

        [Fact]
        public void BackupMagazinesAddNoSecondaryStockToWisadel()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            CharacterBody commando = Host.Monster(0f, 10f);
            // Three magazines give Commando 1 + 3 = 4 secondary stock, while Wis'adel's secondary
            // stays at a maximum of two.
            wisadel.master.inventory.GiveItemPermanent(RoR2Content.Items.SecondarySkillMagazine, 3);
            commando.master.inventory.GiveItemPermanent(RoR2Content.Items.SecondarySkillMagazine, 3);
            Game.Tick(10f);

            Assert.Equal(4, commando.skillLocator.secondary.stock);
            Assert.Equal(2, wisadel.skillLocator.secondary.maxStock);
            Assert.Equal(2, wisadel.skillLocator.secondary.stock);
        }
    }
}
