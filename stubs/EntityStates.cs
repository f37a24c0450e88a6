// Stand-in for the game's entity states: the states the skills derive from and the common ones.
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;

        public SerializableEntityStateType(Type stateType) => typeName = stateType.FullName;

        public Type stateType
        {
            get
            {
                string name = typeName;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            }
        }

        internal EntityState Create() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub. In the game it holds only where the code has authority over
        /// the object, so it is false for bodies that the local side does not control.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();
        public ModelLocator modelLocator => outer.GetComponent<ModelLocator>();
        public CameraTargetParams cameraTargetParams => outer.GetComponent<CameraTargetParams>();

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public virtual void OnSerialize(NetworkWriter writer) { }

        public virtual void OnDeserialize(NetworkReader reader) { }

        public float GetDeltaTime() => Time.fixedDeltaTime;

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();

        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();

        /// <summary>
        /// The three animation calls do nothing in this stub, whereas the game plays the named
        /// state on the model's Animator.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName) { }

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition) { }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) { }
    }

    public class Idle : EntityState { }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        public Ray GetAimRay() => inputBank.GetAimRay();

        public bool RollCrit() => Util.CheckRoll(critStat, characterBody.master);
    }

    public class BaseSkillState : BaseState { }

    /// <summary>
    /// Moves the body as the input bank says and executes the skills whose buttons are down; a
    /// skill that must be pressed runs only on the frame its button was pressed.
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// Unlike the game's main state, this one neither jumps nor sprints. It only sets the move
        /// direction and fires the skills.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = inputBank.moveVector;
            Perform(skillLocator.primary, inputBank.skill1);
            Perform(skillLocator.secondary, inputBank.skill2);
            Perform(skillLocator.utility, inputBank.skill3);
            Perform(skillLocator.special, inputBank.skill4);
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }

        private static void Perform(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }

    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Hands over to the main state on its first tick, whereas the game's spawn state waits
            // out a duration first.
            outer.SetNextStateToMain();
        }
    }

    public class GenericCharacterDeath : BaseState
    {
        protected void DestroyModel()
        {
            Transform model = GetModelTransform();
            if (model) Destroy(model.gameObject);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Commando
{
    public class DodgeState : BaseState
    {
        public static float dodgeFOV = 82f;
    }
}
