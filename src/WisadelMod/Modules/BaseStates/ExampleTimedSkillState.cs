/*
 * Sets the timing of a BaseTimedSkillState: a base duration of 1.5 with a cast window opening at
 * 20% and closing at 90% of it. The enter, fixed-update and exit cast hooks are empty.
 */
using EntityStates;
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace WisadelMod.Modules.BaseStates
{
    //inherit from BaseTimedSkillState
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration
        {
            get
            {
                return 1.5f; //here is an example float value showing how to assign it
            }
        }
        public override float TimedBaseCastStartPercentTime
        {
            get
            {
                return 0.2f;
            }
        }
        /// <summary>
        /// With a duration of 1.5, the window runs from 0.3 to 1.35.
        /// </summary>
        public override float TimedBaseCastEndPercentTime
        {
            get
            {
                return 0.9f;
            }
        }
        protected override void OnCastEnter()
        {
        }
        protected override void OnCastFixedUpdate()
        {
        }
        protected override void OnCastExit()
        {
        }
    }
}
