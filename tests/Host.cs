using System.Collections;
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using WisadelMod.Survivors.Wisadel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WisadelMod.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the example host does; each test starts from an empty scene.
    /// </summary>
    internal static class Host
    {
        private static bool loaded;

        public static void Start(int seed = 1)
        {
            if (!loaded) Game.LoadPlugin(typeof(WisadelPlugin));
            loaded = true;
            Game.Clear();
            Random.InitState(seed);
        }

        /// <summary>
        /// Wis'adel as the player, past her spawn state.
        /// </summary>
        public static CharacterBody Player(float x = 0f, float z = 0f)
        {
            CharacterBody player = Game.SpawnPlayer("WisadelBody", new Vector3(x, 0f, z));
            Game.Step(5);
            return player;
        }

        public static CharacterBody Monster(float x, float z) => Game.SpawnMonster("CommandoBody", new Vector3(x, 0f, z));

        public static int Count(string linePrefix) => Game.log.Count(line => line.StartsWith(linePrefix));

        public static bool Marked(CharacterBody body) => body.HasBuff(WisadelStaticValues.markDebuff);

        public static int MarkVisuals(CharacterBody body) => Enumerable.Range(0, body.transform.childCount).Count(i => body.transform.GetChild(i).name.StartsWith("MarkIndicatorEffect"));

        public static CharacterBody[] Revenants() => Game.Bodies().Where(body => body.name.StartsWith("RevenantBody") && body.healthComponent.alive).ToArray();

        /// <summary>
        /// Places a Revenant where the aim meets the ground: one press enters the state, the next
        /// places.
        /// </summary>
        public static void Place(float x, float z)
        {
            Game.Aim(new Vector3(x, 0f, z));
            Game.Press(SkillSlot.Secondary);
            Game.Press(SkillSlot.Secondary);
        }

        /// <summary>
        /// A field of her WisadelComponent, which the plug-in keeps internal.
        /// </summary>
        public static object WisadelField(CharacterBody wisadel, string field)
        {
            MonoBehaviour component = wisadel.GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == "WisadelComponent");
            return component.GetType().GetField(field).GetValue(component);
        }

        public static int RevenantCount(CharacterBody wisadel) => ((IList)WisadelField(wisadel, "revenantList")).Count;

        public static void Hit(CharacterBody victim, CharacterBody attacker, float damage) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, inflictor = attacker.gameObject, damage = damage });
    }
}
