/*
 * Registers the survivor's display strings with Language.Add. These cover the name, description,
 * lore, outro texts and skin name, plus the passive, each skill and its Assault variant, the
 * monolith shot and the mastery achievement. Every key starts with the developer prefix plus
 * "_WISADEL_". Numbers in the descriptions are built from WisadelStaticValues, so changing a
 * coefficient there changes the text. Init is the entry point and runs AddWisadelTokens once.
 */
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelTokens
    {
        public static void Init()
        {
            AddWisadelTokens();
        }

        /// <summary>
        /// Hex colors placed inside color tags to tint mentions of Shadow's Mark and of Assault.
        /// </summary>
        private static string markHex = "#9e2010";
        private static string specialHex = "#bf2eac";

        public static void AddWisadelTokens()
        {
            #region Wisadel
            // Each key is the developer prefix followed by a suffix such as "_WISADEL_NAME".
            // WisadelUnlockables builds the same prefix by hand, so both must change together.
            string prefix = WisadelMod.WisadelPlugin.DEVELOPER_PREFIX + "_WISADEL_";
            string desc = "She LOVES hearing people call her brand spanking new name! <color=#d4a496>" + System.Environment.NewLine;
            string outro = "..and so she left, her craving for destruction temporarily satiated.";
            string outroFailure = "..and so she left, embracing obliteration.";

            Language.Add(prefix + "NAME", "Wis'adel");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Arsonist");
            Language.Add(prefix + "LORE", "How did we get here?");
            Language.Add(prefix + "OUTRO_FLAVOR", outro);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailure);
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");

            Language.Add(prefix + "PASSIVE_NAME", "Shadow's Mark");
            // Renders detonateChance as 15% and primaryDamageCoeficient times 100 as 150% TOTAL
            // damage.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", $"<color={markHex}>Shadow's Mark</color> can be applied to enemies and has a <style=cIsDamage>{WisadelStaticValues.detonateChance}%</style> chance to detonate for <style=cIsDamage>{WisadelStaticValues.primaryDamageCoeficient * 100f}% TOTAL damage</style> when hit.");
            #endregion

            #region Double Tap
            Language.Add(prefix + "SKILL_DOUBLETAP_NAME", "Double Tap");
            // 1.5 times 100 renders as 150% per projectile.
            Language.Add(prefix + "SKILL_DOUBLETAP_DESCRIPTION", $"Fire two small AOE projectiles that deal <style=cIsDamage>{WisadelStaticValues.primaryDamageCoeficient * 100f}% damage</style> each.");

            // specialDamageCoefficient 15 renders as 1500% here.
            Language.Add(prefix + "SKILL_DOUBLETAP_ALT", $"<style=cKeywordName><color={specialHex}>Assault</color></style><style=cSub>Gain 5 ammo. Fire high-powered explosive shots that deal <style=cIsDamage>{WisadelStaticValues.specialDamageCoefficient * 100f}% damage</style>, which always detonates <color={WisadelTokens.markHex}>Shadow's Mark</color>.</style>");
            #endregion

            #region Monolith
            Language.Add(prefix + "SKILL_REVENANT_NAME", "Shadow of Revenant");
            Language.Add(prefix + "SKILL_REVENANT_DESCRIPTION", $"Place a sturdy monolith that fires at enemies and applies <color={WisadelTokens.markHex}>Shadow's Mark</color>. <b>[Backup Magazine]</b> increases monolith attack speed.");

            Language.Add(prefix + "SKILL_REVENANT_ALT", $"<style=cKeywordName><color={WisadelTokens.specialHex}>Assault</color></style><style=cSub>Gain 1 stock. Monoliths no longer attack independently, but coordinate their attacks with Wis'adel.</style>");

            #endregion

            #region Bombs
            Language.Add(prefix + "SKILL_BOMB_NAME", "Bomb and Weave");
            // 5.5 times 100 renders as 550%.
            Language.Add(prefix + "SKILL_BOMB_DESCRIPTION", $"Perform an evasive maneuver while throwing a bomb that deals <style=cIsDamage>{WisadelStaticValues.bombDamageCoefficient * 100f}% damage</style> and applies <color={WisadelTokens.markHex}>Shadow's Mark</color>.");

            Language.Add(prefix + "SKILL_BOMB_ALT", $"<style=cKeywordName><color={WisadelTokens.specialHex}>Assault</color></style><style=cSub>Ejects three bombs instead of one.</style>");
            #endregion

            #region Assault
            Language.Add(prefix + "SKILL_DAWN_NAME", "Explosive Dawn");
            Language.Add(prefix + "SKILL_DAWN_DESCRIPTION", $"Enter <color={WisadelTokens.specialHex}>Assault</color> state. ");
            #endregion

            #region Projectiles
            Language.Add(prefix + "REVENANT_SHOOT_NAME", "Revenant's Touch");
            // revShotCoefficient 2 renders as 200%.
            Language.Add(prefix + "REVENANT_SHOOT_DESCRIPTION", $"Fires a ray dealing <style=cIsDamage>{WisadelStaticValues.revShotCoefficient * 100f}% damage</style> that applies <color={WisadelTokens.markHex}>Shadow's Mark</color>.");

            #endregion

            #region Achievements
            // The achievement name and description keys come from the Tokens helpers applied to
            // the prefix plus "masteryAchievement". WisadelUnlockables builds the same name key
            // for the mastery unlockable, so the two strings must stay in step.
            Language.Add(Tokens.GetAchievementNameToken(prefix + "masteryAchievement"), "Wisadel: Mastery");
            
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "masteryAchievement"), "As Wisadel, beat the game or obliterate on Monsoon.");
            #endregion
        }
    }
}
