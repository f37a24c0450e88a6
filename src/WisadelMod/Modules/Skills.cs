/*
 * Sets up a body's skills. CreateGenericSkillWithSkillFamily adds a slot backed by a new
 * registered family and wires it into the skill locator. The Add*Skills methods then append skill
 * defs to that family as variants, so a slot must exist before its skills are added.
 * CreateSkillDef copies every value from a SkillDefInfo into a new skill def and registers it.
 * ClearGenericSkills removes the existing slot components, such as those inherited from a cloned
 * body.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace WisadelMod.Modules
{
    public static class Skills
    {
        /// <summary>
        /// Adds a skill slot with a new, empty, registered skill family and puts it in the skill
        /// locator's slot.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            // The slot's skill name is the enum name, for example "Secondary".
            skill.skillName = skillSlot.ToString();
            skill.hideInCharacterSelect = hidden;

            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            // For example, a prefab named "WisadelBody" and the Secondary slot give
            // "WisadelBodySecondaryFamily".
            newFamily.name = targetPrefab.name + skillSlot + "Family";
            skill._skillFamily = newFamily;
            Content.AddSkillFamily(newFamily);

            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            // Any slot value without a case below leaves the locator unchanged, though the
            // component and family are still created.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        public static void ClearGenericSkills(GameObject targetPrefab)
        {
            // Removes every GenericSkill on the prefab root; the skill locator fields are not
            // reset here.
            foreach (GenericSkill skill in targetPrefab.GetComponents<GenericSkill>())
            {
                Object.Destroy(skill);
            }
        }

        /// <summary>
        /// Needs the primary slot created first, so that the locator's primary holds a family.
        /// </summary>
        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary._skillFamily, skillDefs);

        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary._skillFamily, skillDefs);

        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility._skillFamily, skillDefs);

        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special._skillFamily, skillDefs);

        private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            // Appends in call order, so earlier skill defs get lower variant indices and existing
            // variants are kept.
            skillFamily.variants = skillFamily.variants.Concat(skillDefs.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef })).ToArray();
        }

        /// <summary>
        /// A registered skill def with every value of skillDefInfo.
        /// </summary>
        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            // The asset name and the skill name are the same string.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            // Stock fields come straight from the info, whose defaults are one stock, recharging
            // one and consuming one per use.
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.attackSpeedBuffsRestockSpeed = skillDefInfo.attackSpeedBuffsRestockSpeed;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // Registered as soon as it is created; a def nobody uses is still handed to the game.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// The values of a skill def; a value left out keeps the default here.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// Defaults to an empty array, so a skill with no keywords never carries a null.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;
        /// <summary>
        /// With these defaults a skill holds one charge, needs one to fire and spends one each use.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// The skill refills fully when assigned unless this is turned off.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool mustKeyPress;
        public bool beginSkillCooldownOnSkillEnd;
        public bool attackSpeedBuffsRestockSpeed;

        /// <summary>
        /// Defaults: counts as a combat skill and stops sprinting on use, but is not cancelled by
        /// sprinting.
        /// </summary>
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }
}
