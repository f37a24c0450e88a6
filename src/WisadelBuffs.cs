/*
 * Holds the armor buff definition. Init receives an asset bundle but has an empty body, so
 * armorBuff stays unassigned.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelBuffs
    {
        public static BuffDef armorBuff;

        public static void Init(AssetBundle assetBundle)
        {
        }
    }
}
