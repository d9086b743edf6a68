// Stand-in for the game's own types (RoR2, RoR2.Skills, RoR2.Orbs, RoR2.Projectile): bodies,
// motors, input, skills, health and damage, teams, orbs and projectiles, plainly enough for the
// mod's states to run. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum BuffIndex { HiddenInvincibility, ArmorBoost, Immune, Cloak, ElephantArmorBoost }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum DamageColorIndex { Default }
    [Flags] public enum DamageType { Generic = 0, Stun1s = 1, Silent = 2 }
    public struct ProcChainMask { }

    public class CharacterBody : MonoBehaviour
    {
        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public float baseMaxHealth = 100f, baseMoveSpeed = 7f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f, baseJumpPower = 15f;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool isSprinting;
        public CharacterMaster master;
        public List<TimedBuff> timedBuffs = new List<TimedBuff>();

        /// <summary>
        /// These stats ignore level and items in this stub, unlike RoR2, where RecalculateStats
        /// derives them from the base values, level and items.
        /// </summary>
        public float maxHealth => baseMaxHealth;
        public float moveSpeed => baseMoveSpeed * (isSprinting ? sprintingSpeedMultiplier : 1f);
        public float damage => baseDamage;
        public float attackSpeed => baseAttackSpeed;
        public float crit => baseCrit;
        public float jumpPower => baseJumpPower;

        public void AddTimedBuff(BuffIndex buffType, float duration) => timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration });
        public bool HasBuff(BuffIndex buffType) => timedBuffs.Any(b => b.buffIndex == buffType);

        void FixedUpdate()
        {
            foreach (TimedBuff b in timedBuffs) b.timer -= Time.fixedDeltaTime;
            timedBuffs.RemoveAll(b => b.timer <= 0f);
        }
    }

    /// <summary>
    /// Moves the body by its velocity above the ground plane y = 0, and not sideways into other
    /// bodies' colliders; walking accelerates toward moveDirection.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float acceleration = 80f;
        public float gravity = -30f;
        public float radius = 0.5f;
        public bool isGrounded { get; private set; } = true;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector3 target = moveDirection * GetComponent<CharacterBody>().moveSpeed;
            Vector3 change = new Vector3(target.x - velocity.x, 0f, target.z - velocity.z);
            if (change.magnitude > acceleration * dt) change = change.normalized * (acceleration * dt);
            velocity += change;
            velocity.y += gravity * dt;
            Vector3 next = transform.position + velocity * dt;
            foreach (Collider c in Physics.OverlapSphere(next, radius, LayerIndex.entityPrecise.mask))
                if (c.gameObject != gameObject && (c.transform.position - next).magnitude < (c.transform.position - transform.position).magnitude)
                {
                    next = new Vector3(transform.position.x, next.y, transform.position.z);
                    velocity = new Vector3(0f, velocity.y, 0f);
                }
            transform.position = next;
            isGrounded = transform.position.y <= 0f;
            if (isGrounded)
            {
                transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                velocity.y = 0f;
            }
        }
    }

    /// <summary>Turns the body to face its horizontal moveVector.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Animator modelAnimator;

        public Vector3 forward
        {
            get => transform.forward;
            set
            {
                value.y = 0f;
                if (value != Vector3.zero) transform.forward = value;
            }
        }

        void FixedUpdate() => forward = moveVector;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
        }

        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;

        public GenericSkill FindSkill(string skillName) => gameObject.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == skillName);
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public string skillName;
        SkillDef baseSkill;
        List<(object source, SkillDef skillDef, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        /// <summary>The highest override, else the base skill.</summary>
        public SkillDef skillDef => overrides.OrderByDescending(o => o.priority).Select(o => o.skillDef).FirstOrDefault() ?? baseSkill;

        public void SetBaseSkill(SkillDef skillDef) => baseSkill = skillDef;

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (!overrides.Contains((source, skillDef, priority))) overrides.Add((source, skillDef, priority));
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority) => overrides.Remove((source, skillDef, priority));

        /// <summary>
        /// There is no cooldown or stock check in this stub, so only the machine's interrupt
        /// priority can refuse a skill. In RoR2, ExecuteIfReady fails while the skill cannot
        /// execute.
        /// </summary>
        public bool ExecuteIfReady()
        {
            SkillDef def = skillDef;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            return machine.SetInterruptState((EntityState)Activator.CreateInstance(def.activationState.stateType), def.interruptPriority);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }

    public class NetworkUser : MonoBehaviour
    {
        public Rewired.Player inputPlayer;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;

        public static TeamIndex GetObjectTeam(GameObject gameObject) => gameObject.GetComponent<TeamComponent>()?.teamIndex ?? TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour { }

    public class HurtBox : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public HurtBoxGroup hurtBoxGroup;
        public HealthComponent healthComponent;
    }

    public class DamageInfo
    {
        public float damage;
        public GameObject attacker;
        public float procCoefficient;
        public Vector3 position;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public bool rejected;
    }

    public interface IOnIncomingDamageServerReceiver
    {
        void OnIncomingDamageServer(DamageInfo damageInfo);
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;

        public float fullHealth => body ? body.maxHealth : 0f;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        /// <summary>The body's receivers see the damage first and may reject it; invincible and immune bodies take none.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            foreach (IOnIncomingDamageServerReceiver receiver in gameObject.GetComponents<IOnIncomingDamageServerReceiver>())
                receiver.OnIncomingDamageServer(damageInfo);
            // Damage is taken as given in this stub: no armor reduction, crit doubling, shield or
            // death, all of which RoR2's HealthComponent handles.
            if (damageInfo.rejected || body && (body.HasBuff(BuffIndex.HiddenInvincibility) || body.HasBuff(BuffIndex.Immune))) return;
            health = Mathf.Max(health - damageInfo.damage, 0f);
        }
    }

    /// <summary>No items here, so a hit procs nothing.</summary>
    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public struct LayerIndex
    {
        public int intVal;
        public int mask => 1 << intVal;
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
    }

    public static class Util
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// effectOriginMaster is ignored in this stub, so luck never changes a roll; RoR2 reads the
        /// master's luck.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) => percentChance > 0f && random.NextDouble() * 100.0 < percentChance;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
    }

    public class SurvivorDef
    {
        public GameObject bodyPrefab;
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public bool mustKeyPress;
        public Sprite icon;
    }

    public static class SkillCatalog
    {
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static IEnumerable<SkillDef> allSkillDefs => skillDefs;
    }
}

namespace RoR2.Orbs
{
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public virtual void OnArrival() { }
    }

    public class GenericDamageOrb : Orb
    {
        public float damageValue;
        public GameObject attacker;
        public bool isCrit;
        public TeamIndex teamIndex;
        public float procCoefficient;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;

        public override void OnArrival()
        {
            if (target) target.healthComponent.TakeDamage(new DamageInfo { damage = damageValue, attacker = attacker, crit = isCrit, procCoefficient = procCoefficient, position = target.transform.position, damageColorIndex = damageColorIndex });
        }
    }

    public class HuntressArrowOrb : GenericDamageOrb { }
    public class LightningStrikeOrb : GenericDamageOrb { }

    /// <summary>An orb arrives at once: its damage reaches its target.</summary>
    public class OrbManager
    {
        public static OrbManager instance = new OrbManager();
        public void AddOrb(Orb orb) => orb.OnArrival();
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
    }

    /// <summary>A fired copy stands at the given position and rotation and carries its owner and damage; it does not fly.</summary>
    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// force, target and speedOverride are ignored in this stub, whereas RoR2 passes them on to
        /// the fired projectile.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.crit = crit;
        }
    }
}
