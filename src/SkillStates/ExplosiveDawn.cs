/*
 * Runs a transformed mode that lasts as long as this state. Entering swaps the primary, secondary
 * and utility skills for override skills, grants one extra secondary charge, stashes and empties
 * the special's stock, and tells the character's WisadelComponent to enable the mode. Each tick
 * holds the special's recharge at zero. The mode ends when primary stock runs out or the special
 * is pressed again after a half-second guard; ExitTransformation then restores the skills and
 * stock, and a short wait precedes the return to main. If the state is left before that, OnExit
 * runs the exit instead.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class ExplosiveDawn : BaseSkillState
    {
        private WisadelMod.Survivors.Wisadel.Components.WisadelComponent wisadelComponent = null;
        /// <summary>
        /// Keeps a special press within the first half second from ending the mode.
        /// </summary>
        private float toggleCooldown;
        private float enterDuration = 1f;
        private float exitDuration = 0.1f;
        private float exitStopwatch = 0f;
        /// <summary>
        /// Set once ExitTransformation has run, so OnExit does not run it a second time.
        /// </summary>
        private bool queueExit = false;
        /// <summary>
        /// Special stock at entry, restored on exit; while the mode is active the special's stock
        /// stays at 0.
        /// </summary>
        private int stockOnActivation;

        public override void OnEnter()
        {
            base.OnEnter();
            toggleCooldown = 0.5f;

            if (wisadelComponent == null) wisadelComponent = characterBody.GetComponent<WisadelMod.Survivors.Wisadel.Components.WisadelComponent>();

            EnterTransformation();
        }

        public override void OnExit()
        {
            if (!queueExit) ExitTransformation();
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            toggleCooldown -= GetDeltaTime();

            // Zeroing the stopwatch every tick stops the special from recharging during the mode.
            skillLocator.special.rechargeStopwatch = 0f;
            // Ends the mode when the override primary has no stock left, or on a fresh special
            // press once the guard has elapsed.
            if (!queueExit && (skillLocator.primary.stock <= 0 || (inputBank.skill4.justPressed && toggleCooldown <= 0f)))
            {
                ExitTransformation();
                queueExit = true;
            }

            if (queueExit)
            {
                exitStopwatch += GetDeltaTime();
                // Leaves the state once 0.1 seconds have passed after the exit starts.
                if (exitStopwatch > exitDuration) outer.SetNextStateToMain();
            }
        }

        private void EnterTransformation()
        {
            // Captured before the override and written back afterwards, so the secondary's
            // recharge progress carries over to the override skill.
            int secondaryStock = skillLocator.secondary.stock;
            float secondaryCooldownProgress = skillLocator.secondary.rechargeStopwatch;

            skillLocator.primary.SetSkillOverride(this, WisadelStaticValues.primaryOverride, GenericSkill.SkillOverridePriority.Upgrade);
            skillLocator.secondary.SetSkillOverride(this, WisadelStaticValues.secondaryOverride, GenericSkill.SkillOverridePriority.Upgrade);
            skillLocator.utility.SetSkillOverride(this, WisadelStaticValues.utilityOverride, GenericSkill.SkillOverridePriority.Upgrade);

            // Adds one charge, capped at maxStock. With 1 of 2 charges the secondary ends with 2;
            // with 2 of 2 it stays at 2.
            skillLocator.secondary.stock = Mathf.Min(secondaryStock + 1, skillLocator.secondary.maxStock);
            skillLocator.secondary.rechargeStopwatch = secondaryCooldownProgress;

            stockOnActivation = skillLocator.special.stock;
            skillLocator.special.stock = 0;

            wisadelComponent.EnableDawn();

            PlayAnimation("Rifle", "RifleEnter");
            Util.PlaySound("Play_DawnEnter", gameObject);
        }

        private void ExitTransformation()
        {
            // Captured again so the override's charges and progress carry back to the base
            // secondary.
            int secondaryStock = skillLocator.secondary.stock;
            float secondaryCooldownProgress = skillLocator.secondary.rechargeStopwatch;

            skillLocator.primary.UnsetSkillOverride(this, WisadelStaticValues.primaryOverride, GenericSkill.SkillOverridePriority.Upgrade);
            skillLocator.secondary.UnsetSkillOverride(this, WisadelStaticValues.secondaryOverride, GenericSkill.SkillOverridePriority.Upgrade);
            skillLocator.utility.UnsetSkillOverride(this, WisadelStaticValues.utilityOverride, GenericSkill.SkillOverridePriority.Upgrade);

            skillLocator.secondary.stock = secondaryStock;
            skillLocator.secondary.rechargeStopwatch = secondaryCooldownProgress;

            skillLocator.special.stock = stockOnActivation;

            wisadelComponent.DisableDawn();

            PlayAnimation("Rifle", "RifleExit");
            Util.PlaySound("Play_DawnExit", gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
