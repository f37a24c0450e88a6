/*
 * Declares a mastery achievement tied to the Wisadel survivor's body name and a required
 * difficulty coefficient of 3. The checking itself is left to BaseMasteryAchievement.
 */
using R2API;
using RoR2;
using WisadelMod.Modules;
using WisadelMod.Modules.Achievements;
using WisadelMod.Modules.Characters;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel.Achievements
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class WisadelMasteryAchievement : BaseMasteryAchievement
    {
        public const string identifier = "DORNEVAN_WISADEL_masteryAchievement";
        public const string unlockableIdentifier = "DORNEVAN_WISADEL_masteryUnlockable";

        /// <summary>
        /// This is read from the survivor's singleton, so WisadelSurvivor.instance must be set
        /// before the achievement reads it.
        /// </summary>
        public override string RequiredCharacterBody => WisadelSurvivor.instance.bodyName;

        public override float RequiredDifficultyCoefficient => 3;
    }
}
