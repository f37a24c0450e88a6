/*
 * Base for a character's item displays. A subclass only appends rule groups to the list it is
 * handed, and SetItemDisplays wraps that list in a fresh rule set assigned to the model.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace WisadelMod.Modules.Characters
{
    public abstract class ItemDisplaysBase
    {
        /// <summary>
        /// Gives the model a rule set with the rules that SetItemDisplayRules appends.
        /// </summary>
        public void SetItemDisplays(CharacterModel targetCharacterModel)
        {
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            // Groups are kept in the order the subclass appends them; an empty list still gives
            // the model an empty rule set.
            SetItemDisplayRules(itemDisplayRules);

            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // The array is copied here, so later changes to the list do not reach the rule set.
            itemDisplayRuleSet.keyAssetRuleGroups = itemDisplayRules.ToArray();
            targetCharacterModel.itemDisplayRuleSet = itemDisplayRuleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
