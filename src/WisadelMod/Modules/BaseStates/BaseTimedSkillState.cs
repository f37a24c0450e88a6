using EntityStates;

namespace WisadelMod.Modules.BaseStates
{
    /// <summary>
    /// A skill state that lasts TimedBaseDuration divided by attack speed. OnCastEnter runs once at
    /// the start fraction, OnCastFixedUpdate each tick until the end fraction and OnCastExit once
    /// then; at the full duration the machine returns to main.
    /// </summary>
    public abstract class BaseTimedSkillState : BaseSkillState
    {
        public abstract float TimedBaseDuration { get; }
        public abstract float TimedBaseCastStartPercentTime { get; }
        public virtual float TimedBaseCastEndPercentTime => 1f;

        protected float duration;
        protected float castStartTime;
        protected float castEndTime;
        protected bool hasFired;
        protected bool hasExited;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = TimedBaseDuration / attackSpeedStat;
            castStartTime = TimedBaseCastStartPercentTime * duration;
            castEndTime = TimedBaseCastEndPercentTime * duration;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasFired && fixedAge >= castStartTime)
            {
                hasFired = true;
                OnCastEnter();
            }

            if (hasFired && !hasExited)
            {
                if (fixedAge < castEndTime) OnCastFixedUpdate();
                else
                {
                    hasExited = true;
                    OnCastExit();
                }
            }

            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        protected virtual void OnCastEnter() { }

        protected virtual void OnCastFixedUpdate() { }

        protected virtual void OnCastExit() { }
    }
}
