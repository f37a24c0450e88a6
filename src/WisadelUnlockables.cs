/*
 * Creates the mastery skin's unlockable through the content module. It is keyed by the developer
 * prefix, linked to the mastery achievement's name token and shown with a sprite from
 * WisadelSurvivor.instance's asset bundle, so Init must run after that instance and its bundle
 * exist. characterUnlockableDef is left unset.
 */
using RoR2;
using UnityEngine;
using WisadelMod.Modules;
using WisadelMod.Modules.Characters;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelUnlockables
    {
        public static UnlockableDef characterUnlockableDef;
        public static UnlockableDef masterySkinUnlockableDef;

        public static void Init()
        {
            masterySkinUnlockableDef = Modules.Content.CreateAndAddUnlockbleDef(
                WisadelMod.WisadelPlugin.DEVELOPER_PREFIX + "_WISADEL_masteryUnlockable",
                Tokens.GetAchievementNameToken(WisadelMod.WisadelPlugin.DEVELOPER_PREFIX + "_WISADEL_masteryAchievement"),
                WisadelSurvivor.instance.assetBundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
