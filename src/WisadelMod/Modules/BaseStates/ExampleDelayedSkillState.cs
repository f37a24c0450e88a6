using System.Linq;
using UnityEngine;
using RoR2;
using EntityStates;

namespace WisadelMod.Modules.BaseStates
{
    //inherit from BaseTimedSkillState
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration //overriding TimedBaseDuration allowing you to assign the length of the entire skill
        {
            get
            {
                return 1.5f; //here is the value being assigned
            }
        }

        /// <summary>
        /// Only the start point is overridden: 0.2 of 1.5 is 0.3. The end point comes from
        /// BaseTimedSkillState.
        /// </summary>
        public override float TimedBaseCastStartPercentTime 
        {
            get
            {
                return 0.2f;
            }
        }

        protected override void OnCastEnter()
        {
        }
    }
}
