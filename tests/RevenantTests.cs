/*
 * Covers the Revenants Wis'adel places with her secondary: how many can stand at once and which
 * one is removed when a new one goes down, how Backup Magazines reach them, and the marking beam
 * of their RevBlitz state. Revenants are found by body name among living bodies, while
 * Host.RevenantCount reads the list her WisadelComponent keeps, so the tests check that the scene
 * and her own bookkeeping agree.
 */
using System.Linq;
using EntityStates;
using RoR2;
using StandIn;
using UnityEngine;
using WisadelMod.Survivors.Wisadel.SkillStates;
using Xunit;

namespace WisadelMod.Tests
{
    public class RevenantTests
    {
        [Fact]
        public void ShadowOfRevenantPlacesUpToTwoRevenantsAndAThirdUndeploysTheOldest()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();

            Game.Aim(new Vector3(3f, 0f, 3f));
            // The first press only enters placing; nothing exists until the second press.
            Game.Press(SkillSlot.Secondary);
            Assert.Empty(Host.Revenants());
            Game.Press(SkillSlot.Secondary);
            Host.Place(-3f, 3f);
            // This third placement finds the secondary at zero stock and places nothing, so only
            // the first two positions appear below, in placement order.
            Host.Place(0f, 9f);

            CharacterBody[] placed = Host.Revenants();
            Assert.Equal(new[] { new Vector3(3f, 0f, 3f), new Vector3(-3f, 0f, 3f) }, placed.Select(r => r.transform.position));
            Assert.All(placed, r => Assert.Equal(TeamIndex.Player, r.teamComponent.teamIndex));
            Assert.Equal(0, wisadel.skillLocator.secondary.stock);
            Assert.Equal(2, Host.RevenantCount(wisadel));
            // The Weapon machine is expected back in Idle once placing ends.
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(wisadel.gameObject, "Weapon").state);

            // Thirty seconds recharge the secondary so a placement can go ahead with two Revenants
            // already standing.
            Game.Tick(30f);
            Host.Place(0f, 5f);
            Game.Step(2);

            // Unity's overloaded equality reports a destroyed object as null; the oldest Revenant
            // is gone and the new one follows the survivor in order.
            Assert.True(placed[0].gameObject == null);
            Assert.Equal(new[] { new Vector3(-3f, 0f, 3f), new Vector3(0f, 0f, 5f) }, Host.Revenants().Select(r => r.transform.position));
            Assert.Equal(2, Host.RevenantCount(wisadel));
            // The removal logs one death, one sound and one effect.
            Assert.Equal(1, Host.Count("death RevenantBody"));
            Assert.Equal(1, Host.Count("sound Play_RevDestroy"));
            Assert.Equal(1, Host.Count("effect RevDeathEffect"));
        }

        [Fact]
        public void ARevenantShootsMarkingBeamsFasterWithBackupMagazines()
        {
            Host.Start();
            CharacterBody wisadel = Host.Player();
            // One Backup Magazine on Wis'adel is expected to reach the Revenant as ten
            // BoostAttackSpeed rather than as a magazine.
            wisadel.master.inventory.GiveItemPermanent(RoR2Content.Items.SecondarySkillMagazine, 1);
            Host.Place(3f, 3f);
            CharacterBody revenant = Host.Revenants().Single();
            CharacterBody target = Host.Monster(0f, 20f);
            Game.Tick(4.5f);

            Assert.Equal(10, revenant.inventory.GetItemCountEffective(RoR2Content.Items.BoostAttackSpeed));
            Assert.Equal(0, revenant.inventory.GetItemCountEffective(RoR2Content.Items.SecondarySkillMagazine));
            // In 4.5 seconds the boosted Revenant fires three beams, each logging a sound, a beam
            // and a muzzle effect and dealing 32, and the target ends up marked.
            Assert.Equal(3, Host.Count("sound Play_RevShoot"));
            Assert.Equal(3, Host.Count("effect RevBeamEffect"));
            Assert.Equal(3, Host.Count("effect RevMuzzleEffect"));
            Assert.Equal(3, Host.Count("damage 32 to CommandoBody"));
            Assert.True(Host.Marked(target));
        }

        [Fact]
        public void RevBlitzFiresAMarkingBeamAtItsTarget()
        {
            Host.Start();
            Host.Player();
            Host.Place(3f, 3f);
            CharacterBody revenant = Host.Revenants().Single();
            CharacterBody target = Host.Monster(0f, 20f);

            // The Body machine is put into RevBlitz directly with the target's core position,
            // without entering Dawn.
            EntityStateMachine.FindByCustomName(revenant.gameObject, "Body").SetNextState(new RevBlitz { targetPos = target.corePosition });
            Game.Step(1);

            Assert.Equal(1, Host.Count("effect RevBeamBlitzEffect"));
            // A CommandoBody's 110 health minus the 64 a blitz beam deals leaves 46.
            Assert.Equal(46f, target.healthComponent.health);
            Assert.True(Host.Marked(target));
        }
    }
}
