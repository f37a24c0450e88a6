/*
 * Verifies what loading the plug-in registers: the one survivor with its body, display, name and
 * four default skills, the passive, the body's state machines, the AI master's drivers, the
 * Revenant master and body, the projectiles, the mark buff and the effect count. It then spawns
 * Wis'adel and checks that her WisadelComponent holds the wings' ParticleSystemActivator, with the
 * wings idle outside Dawn.
 */
using System.Linq;
using RoR2;
using RoR2.CharacterAI;
using StandIn;
using UnityEngine;
using WisadelMod.Survivors.Wisadel.Components;
using Xunit;

namespace WisadelMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingThePluginHandsWisadelAndHerContentToTheGame()
        {
            Host.Start();

            SurvivorDef survivor = Game.content.survivorDefs.Single();
            Assert.Equal("WisadelBody", survivor.bodyPrefab.name);
            Assert.NotNull(survivor.displayPrefab);
            Assert.Equal("Wis'adel", Language.GetString(survivor.displayNameToken));

            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            // Each slot's family default is compared in primary, secondary, utility, special
            // order.
            Assert.Equal(new[] { "WisadelDoubleTap", "WisadelShadowOfRevenant", "WisadelBombAndWeave", "WisadelExplosiveDawn" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s._skillFamily.defaultSkillDef.skillName));
            Assert.True(skills.passiveSkill.enabled);
            Assert.Equal("Shadow's Mark", Language.GetString(skills.passiveSkill.skillNameToken));
            // The machines are compared in component order, so adding or reordering one breaks
            // this check.
            Assert.Equal(new[] { "Body", "Weapon", "Dawn" }, survivor.bodyPrefab.GetComponents<EntityStateMachine>().Select(m => m.customName));

            GameObject aiMaster = MasterCatalog.FindMasterPrefab("WisadelMonsterMaster");
            // Drivers are compared in component order, from Bomb and Weave down to Flee.
            Assert.Equal(new[] { "Bomb and Weave", "Double Tap", "Place Turret", "Enter Dawn", "Chase", "Flee" }, aiMaster.GetComponents<AISkillDriver>().Select(d => d.customName));
            Assert.Equal(BodyCatalog.FindBodyPrefab("RevenantBody"), MasterCatalog.FindMasterPrefab("RevenantMaster").GetComponent<CharacterMaster>().bodyPrefab);

            Assert.Equal(new[] { "WisadelProjectile", "WisadelBomb", "WisadelBlitzProjectile" }, Game.content.projectilePrefabs.Select(p => p.name));
            Assert.Equal("RevenantMark", Game.content.buffDefs.Single().name);
            Assert.Equal(11, Game.content.effectDefs.Length);

            CharacterBody wisadel = Host.Player();
            Transform wings = wisadel.modelLocator.modelChildLocator.FindChild("Wings");
            // Assert.Same requires the internal wings field, read by reflection, to refer to this
            // very activator.
            Assert.Same(wings.GetComponent<ParticleSystemActivator>(), Host.WisadelField(wisadel, "wings"));
            Assert.All(wings.GetComponentsInChildren<ParticleSystem>(), p => Assert.False(p.isPlaying));
        }
    }
}
