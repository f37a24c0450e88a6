/*
 * Subclasses ItemDisplaysBase with an empty SetItemDisplayRules, so no rules are added to the list
 * it receives.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using WisadelMod.Modules.Characters;

namespace WisadelMod.Survivors.Wisadel
{
    public class WisadelItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
