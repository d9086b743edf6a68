// Stand-in for the game's entity-state machinery (namespace EntityStates, and RoR2's
// EntityStateMachine): states with OnEnter / FixedUpdate / OnExit, the machine that swaps them at
// the next step, and the two main states the mod names. Not the game's code.
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        public Type stateType { get; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub, unlike RoR2, where only the body's network authority gets
        /// true.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Transform GetModelTransform() => GetComponent<ModelLocator>()?.modelTransform;
        public Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            // playbackRateParam and duration are ignored in this stub, so the clip plays at its
            // own speed. RoR2's PlayAnimation sets that parameter so the clip fits duration.
            Animator animator = GetModelAnimator();
            if (animator) animator.Play(animationStateName, animator.GetLayerIndex(layerName));
        }

        public virtual void OnEnter() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void OnExit() { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
        }

        public bool RollCrit() => Util.CheckRoll(critStat, characterBody.master);

        /// <summary>No camera here: the aim follows the body's facing.</summary>
        public Ray GetAimRay() => new Ray(transform.position, characterDirection.forward);
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    /// <summary>Input to movement, jump and sprint, the animator's flags, and the four skill slots.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.moveDirection = inputBank.moveVector;
            characterDirection.moveVector = inputBank.moveVector;
            characterBody.isSprinting = inputBank.sprint.down && inputBank.moveVector != Vector3.zero;
            if (inputBank.jump.justPressed && characterMotor.isGrounded)
                characterMotor.velocity.y = characterBody.jumpPower;
            Animator animator = GetModelAnimator();
            animator.SetBool("isGrounded", characterMotor.isGrounded);
            animator.SetBool("isMoving", inputBank.moveVector != Vector3.zero);
            GenericSkill[] slots = { skillLocator.primary, skillLocator.secondary, skillLocator.utility, skillLocator.special };
            InputBankTest.ButtonState[] buttons = { inputBank.skill1, inputBank.skill2, inputBank.skill3, inputBank.skill4 };
            for (int i = 0; i < slots.Length; i++)
                if (slots[i] && buttons[i].down && (buttons[i].justPressed || !slots[i].skillDef.mustKeyPress))
                    slots[i].ExecuteIfReady();
        }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState((EntityState)Activator.CreateInstance(mainStateType.stateType));

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        /// <summary>
        /// Starts in mainStateType in this stub, whereas RoR2's machine starts in its separate
        /// initialStateType.
        /// </summary>
        void Awake() => SetState((EntityState)Activator.CreateInstance(mainStateType.stateType));

        void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }
    }
}
