/*
 * Runs the game host from the console. It sends game log lines to standard output, loads the
 * plug-in type and prints a summary of the content it registered. It then reads commands one line
 * at a time until input ends. Each line is split on spaces, and Run dispatches on the first word
 * to a Game call. Any exception raised while parsing or dispatching prints the usage text and the
 * loop goes on to the next line. The status command lists every body, the player's skill stocks,
 * how many revenants are alive and what has been unlocked.
 */
using System;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using StandIn;
using UnityEngine;
using WisadelMod;

namespace WisadelHost
{
    /// <summary>
    /// The host's part: loads the plug-in as the loader does, prints what it registered, then
    /// plays the game from commands on standard input, one a line, printing what the game shows.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: spawn BODY X Y Z | ai MASTER X Y Z | aim X Y Z | move X Z | press|hold|release primary|secondary|utility|special | give ITEM COUNT | tick SECONDS | status | endrun win|obliterate|lose DIFFICULTY";

        public static void Main()
        {
            // Makes invariant culture the default for the process's threads, so numbers are not
            // formatted with the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // Subscribed before the plug-in loads, so messages logged during loading are printed
            // too.
            Game.onLog += Console.WriteLine;
            Game.LoadPlugin(typeof(WisadelPlugin));
            PrintRegistered(Game.content);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries stops runs of spaces from making empty words, so a line of
                // only spaces gives zero words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    // A short command throws an index error, a bad number a format error and an
                    // unknown word an ArgumentException; all of them end in the usage line below.
                    // Game calls that already ran before the throw are not undone.
                    Run(words);
                }
                catch (Exception)
                {
                    Console.WriteLine(Usage);
                }
            }
        }

        private static void PrintRegistered(ContentPack content)
        {
            foreach (SurvivorDef survivor in content.survivorDefs)
            {
                Console.WriteLine($"survivor {Language.GetString(survivor.displayNameToken)}: body {survivor.bodyPrefab.name}, display {survivor.displayPrefab.name}");
                SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
                Console.WriteLine($"  passive {Language.GetString(skills.passiveSkill.skillNameToken)}");
                // Each slot shows the default skill def of its family, not the skill the body
                // currently has; PrintStatus shows that one instead.
                foreach (var (slot, skill) in new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) })
                    Console.WriteLine($"  {slot} {skill._skillFamily.defaultSkillDef.skillName}");
            }
            Console.WriteLine($"bodies {content.bodyPrefabs.Length}, masters {content.masterPrefabs.Length}, projectiles {content.projectilePrefabs.Length}, " +
                $"effects {content.effectDefs.Length}, states {content.entityStateTypes.Length}, buffs {content.buffDefs.Length}, unlockables {content.unlockableDefs.Length}");
        }

        /// <summary>
        /// Parses with invariant culture, so "1.5" is read the same on every machine; bad text
        /// throws and the command prints usage.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static Vector3 Point(string[] words, int start) => new Vector3(Number(words[start]), Number(words[start + 1]), Number(words[start + 2]));

        /// <summary>
        /// Case-insensitive, so "primary" and "PRIMARY" both give SkillSlot.Primary.
        /// </summary>
        private static SkillSlot Slot(string word) => (SkillSlot)Enum.Parse(typeof(SkillSlot), word, true);

        private static void Run(string[] words)
        {
            switch (words[0])
            {
                case "spawn":
                    // Only the body named exactly WisadelBody becomes the player; every other name
                    // is spawned as a monster.
                    if (words[1] == "WisadelBody") Game.SpawnPlayer(words[1], Point(words, 2));
                    else Game.SpawnMonster(words[1], Point(words, 2));
                    break;
                case "ai": Game.SpawnAi(words[1], Point(words, 2)); break;
                case "aim": Game.Aim(Point(words, 1)); break;
                case "move": Game.Move(Number(words[1]), Number(words[2])); break;
                case "press": Game.Press(Slot(words[1])); break;
                case "hold": Game.Hold(Slot(words[1]), true); break;
                case "release": Game.Hold(Slot(words[1]), false); break;
                case "give":
                    // Finds a public static field of RoR2Content.Items by its exact name. An
                    // unknown name makes GetField return null, and the GetValue call then throws.
                    // The next line also needs a player to have been spawned.
                    var item = (ItemDef)typeof(RoR2Content.Items).GetField(words[1]).GetValue(null);
                    Game.player.master.inventory.GiveItemPermanent(item, int.Parse(words[2]));
                    break;
                case "tick": Game.Tick(Number(words[1])); break;
                case "status": PrintStatus(); break;
                case "endrun":
                    // A difficulty word other than win, obliterate or lose throws, and the next
                    // line reads the difficulty as an integer.
                    var ending = words[1] == "win" ? RoR2Content.GameEndings.MainEnding
                        : words[1] == "obliterate" ? RoR2Content.GameEndings.ObliterationEnding
                        : words[1] == "lose" ? RoR2Content.GameEndings.StandardLoss : throw new ArgumentException(words[1]);
                    Game.EndRun(ending, int.Parse(words[2]));
                    break;
                default: throw new ArgumentException(words[0]);
            }
        }

        private static void PrintStatus()
        {
            foreach (CharacterBody body in Game.Bodies()) Console.WriteLine(Game.Describe(body));
            // Unity's object truth test skips the skill lines when there is no player.
            if (Game.player)
            {
                SkillLocator skills = Game.player.skillLocator;
                foreach (var (slot, skill) in new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) })
                    Console.WriteLine($"  {slot} {skill.skillDef.skillName} stock {skill.stock}/{skill.maxStock}");
            }
            // Counts only bodies whose name begins with RevenantBody and whose health component
            // still reports them alive.
            Console.WriteLine($"revenants {Game.Bodies().Count(body => body.name.StartsWith("RevenantBody") && body.healthComponent.alive)}");
            Console.WriteLine($"unlocked [{string.Join(", ", Game.unlocked)}]");
        }
    }
}
