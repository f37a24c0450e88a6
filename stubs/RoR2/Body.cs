// Stand-in for the game's characters: bodies, health, masters, inventories, state machines and skills.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public enum BodyIndex { None = -1 }

    public enum DeployableSlot { EngiMine, EngiTurret }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0 }

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public Texture portraitIcon;
        public Color bodyColor;
        public GameObject defaultCrosshairPrefab, preferredPodPrefab;
        public float baseMaxHealth = 110f, levelMaxHealth = 33f, baseRegen = 1f, baseArmor, baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f, baseMoveSpeed = 7f, baseCrit = 1f, radius = 1f;
        public int baseJumpCount = 1;
        public bool alwaysAim;
        public Transform aimOriginTransform, coreTransform;

        [NonSerialized] public CharacterMaster master;
        [NonSerialized] public BodyIndex bodyIndex = BodyIndex.None;
        [NonSerialized] public float maxHealth, damage, attackSpeed = 1f, moveSpeed, crit;
        [NonSerialized] private bool statsDirty = true;
        [NonSerialized] private readonly List<(BuffDef buff, float timer)> timedBuffs = new List<(BuffDef, float)>();
        [NonSerialized] internal readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public Inventory inventory => master ? master.inventory : null;
        public HurtBox mainHurtBox => modelLocator.modelTransform.GetComponent<HurtBoxGroup>().mainHurtBox;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position;

        private void Awake() => maxHealth = baseMaxHealth;

        private void Start() => RecalculateStats();

        private void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                timedBuffs[i] = (timedBuffs[i].buff, timedBuffs[i].timer - Time.fixedDeltaTime);
                if (timedBuffs[i].timer <= 0f) RemoveBuff(timedBuffs[i].buff);
            }
            if (statsDirty) RecalculateStats();
        }

        /// <summary>
        /// Does nothing in this stub. In the game it keeps the body turned toward its aim for the
        /// given time.
        /// </summary>
        public void SetAimTimer(float duration) { }

        public bool HasBuff(BuffDef buffDef) => buffs.TryGetValue(buffDef, out int count) && count > 0;

        /// <summary>
        /// A buff that does not stack only has its timer refreshed.
        /// </summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            int index = timedBuffs.FindIndex(t => t.buff == buffDef);
            if (!buffDef.canStack && HasBuff(buffDef))
            {
                if (index >= 0) timedBuffs[index] = (buffDef, Math.Max(timedBuffs[index].timer, duration));
                return;
            }
            timedBuffs.Add((buffDef, duration));
            buffs[buffDef] = (buffs.TryGetValue(buffDef, out int count) ? count : 0) + 1;
            statsDirty = true;
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (!HasBuff(buffDef)) return;
            buffs[buffDef]--;
            int index = timedBuffs.FindIndex(t => t.buff == buffDef);
            if (index >= 0) timedBuffs.RemoveAt(index);
            statsDirty = true;
        }

        internal void MarkStatsDirty() => statsDirty = true;

        /// <summary>
        /// Runs the hooks of On.RoR2.CharacterBody.RecalculateStats around the game's own
        /// computation.
        /// </summary>
        public void RecalculateStats() => On.RoR2.CharacterBody.Run(this);

        /// <summary>
        /// Unlike the game, this ignores level, buffs and every item but two. Each stat is its base
        /// value, except that attack speed rises 10% per BoostAttackSpeed (3 give 1 × 1.3 = 1.3)
        /// and the secondary gains one stock per SecondarySkillMagazine.
        /// </summary>
        internal void RecalculateStatsInternal()
        {
            statsDirty = false;
            int boosts = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.BoostAttackSpeed) : 0;
            float oldMaxHealth = maxHealth;
            maxHealth = baseMaxHealth;
            damage = baseDamage;
            attackSpeed = baseAttackSpeed * (1f + 0.1f * boosts);
            moveSpeed = baseMoveSpeed;
            crit = baseCrit;
            if (healthComponent && healthComponent.alive) healthComponent.health += maxHealth - oldMaxHealth;
            if (skillLocator && skillLocator.secondary)
                skillLocator.secondaryBonusStockSkill.SetBonusStockFromBody(inventory ? inventory.GetItemCountEffective(RoR2Content.Items.SecondarySkillMagazine) : 0);
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        [NonSerialized] public float health;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body.maxHealth;

        private void Awake() => health = body.baseMaxHealth;

        /// <summary>
        /// Hidden invincibility turns the damage away; otherwise the game reports the damage dealt
        /// and the body dies at zero health.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            // The full damageInfo.damage comes off health. Unlike the game, no armor, shield or
            // block applies, and crit does not double it.
            if (!alive || body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            health -= damageInfo.damage;
            StandIn.Game.Log($"damage {damageInfo.damage:0.##} to {StandIn.Game.Name(this)} ({Math.Max(health, 0f):0.##}/{fullHealth:0.##})");
            GlobalEventManager.ServerDamageDealt(new DamageReport(damageInfo, this));
            if (!alive) Die();
        }

        public void Suicide()
        {
            if (!alive) return;
            health = 0f;
            Die();
        }

        private void Die()
        {
            StandIn.Game.Log("death " + StandIn.Game.Name(this));
            GetComponent<CharacterDeathBehavior>()?.OnDeath();
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        internal void OnDeath()
        {
            string sound = GetComponent<SfxLocator>()?.deathSound;
            if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, gameObject);
            foreach (EntityStateMachine machine in idleStateMachine) machine.SetNextState(new Idle());
            if (deathStateMachine) deathStateMachine.SetNextState(deathState.Create());
        }
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound;
    }

    public class SetStateOnHurt : MonoBehaviour { }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        [NonSerialized] private CharacterBody body;
        [NonSerialized] private readonly List<(Deployable deployable, DeployableSlot slot)> deployables = new List<(Deployable, DeployableSlot)>();

        public Inventory inventory => GetComponent<Inventory>();
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();

        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.teamComponent.teamIndex = teamIndex;
            body.bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab.name);
            return body;
        }

        /// <summary>
        /// One deployable past the slot's limit undeploys the oldest in that slot.
        /// </summary>
        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployables.Add((deployable, slot));
            var inSlot = deployables.Where(d => d.slot == slot).ToList();
            if (inSlot.Count <= GetDeployableSameSlotLimit(slot)) return;
            deployables.Remove(inSlot[0]);
            inSlot[0].deployable.ownerMaster = null;
            inSlot[0].deployable.onUndeploy.Invoke();
        }

        internal void RemoveDeployable(Deployable deployable) => deployables.RemoveAll(d => ReferenceEquals(d.deployable, deployable));

        public int GetDeployableSameSlotLimit(DeployableSlot slot) => slot == DeployableSlot.EngiTurret ? 2 : 1;
    }

    public class MinionOwnership : MonoBehaviour
    {
        [NonSerialized] public CharacterMaster ownerMaster;
    }

    public class Deployable : MonoBehaviour
    {
        [NonSerialized] public CharacterMaster ownerMaster;
        public UnityEvent onUndeploy = new UnityEvent();

        private void OnDestroy()
        {
            if (ownerMaster) ownerMaster.RemoveDeployable(this);
        }
    }

    /// <summary>
    /// Puts a master in the scene as the summoner's minion, on its team, and spawns its body.
    /// </summary>
    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Inventory inventoryToCopy;
        public bool ignoreTeamMemberLimit;

        /// <summary>
        /// ignoreTeamMemberLimit is never read here, so no summon is refused. The game's Perform
        /// returns null when the team is at its member limit and the flag is false.
        /// </summary>
        public CharacterMaster Perform()
        {
            var master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            CharacterBody summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            if (summoner)
            {
                master.teamIndex = summoner.teamComponent.teamIndex;
                master.minionOwnership.ownerMaster = summoner.master;
            }
            if (inventoryToCopy) master.inventory.CopyItemsFrom(inventoryToCopy);
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    public class Inventory : MonoBehaviour
    {
        [NonSerialized] internal readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();

        public int GetItemCountEffective(ItemDef itemDef) => items.TryGetValue(itemDef, out int count) ? count : 0;

        public void GiveItemPermanent(ItemDef itemDef, int count = 1)
        {
            items[itemDef] = GetItemCountEffective(itemDef) + count;
            Changed();
        }

        public void CleanInventory()
        {
            items.Clear();
            Changed();
        }

        internal void CopyItemsFrom(Inventory other)
        {
            foreach (var item in other.items) items[item.Key] = item.Value;
            Changed();
        }

        private void Changed()
        {
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body) body.MarkStatsDirty();
        }
    }

    public class ItemDef : ScriptableObject { }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack, isDebuff;
        public Sprite iconSprite;
    }

    public static class RoR2Content
    {
        private static T Def<T>(string name) where T : ScriptableObject
        {
            T def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            return def;
        }

        public static class Items
        {
            public static readonly ItemDef SecondarySkillMagazine = Def<ItemDef>("SecondarySkillMagazine");
            public static readonly ItemDef BoostAttackSpeed = Def<ItemDef>("BoostAttackSpeed");
        }

        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Def<BuffDef>("HiddenInvincibility");
        }

        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = Def<GameEndingDef>("MainEnding");
            public static readonly GameEndingDef ObliterationEnding = Def<GameEndingDef>("ObliterationEnding");
            public static readonly GameEndingDef StandardLoss = Def<GameEndingDef>("StandardLoss");

            static GameEndings() => MainEnding.isWin = true;
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        [NonSerialized] public Vector3 velocity, moveDirection;
        /// <summary>
        /// Never read here. In the game, while it is set, input does not steer the body until it
        /// touches something.
        /// </summary>
        public bool disableAirControlUntilCollision;

        /// <summary>
        /// Moves the body by its velocity and move direction; gravity pulls it down to the ground,
        /// where its sliding slows.
        /// </summary>
        private void FixedUpdate()
        {
            // Unlike the game's motor, this one collides with no level: the ground is the plane y
            // = 0. Above it, velocity.y drops 30 per second; on it, horizontal velocity slows by
            // 40 per second, so a slide at 8 stops after 0.2 s.
            float dt = Time.fixedDeltaTime;
            if (transform.position.y > 0f) velocity.y -= 30f * dt;
            else velocity = Vector3.MoveTowards(velocity, new Vector3(0f, velocity.y, 0f), 40f * dt);
            Vector3 position = transform.position + (velocity + moveDirection * GetComponent<CharacterBody>().moveSpeed) * dt;
            if (position.y < 0f)
            {
                position.y = 0f;
                velocity.y = Math.Max(velocity.y, 0f);
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public float turnSpeed;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        [NonSerialized] public float fovOverride = -1f;
    }

    public class InputBankTest : MonoBehaviour
    {
        [NonSerialized] public Vector3 aimDirection = Vector3.forward, moveVector;
        [NonSerialized] public ButtonState skill1, skill2, skill3, skill4;

        public Vector3 aimOrigin => GetComponent<CharacterBody>().aimOrigin;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        internal void Push(SkillSlot slot, bool down)
        {
            switch (slot)
            {
                case SkillSlot.Primary: skill1.PushState(down); break;
                case SkillSlot.Secondary: skill2.PushState(down); break;
                case SkillSlot.Utility: skill3.PushState(down); break;
                case SkillSlot.Special: skill4.PushState(down); break;
            }
        }

        public struct ButtonState
        {
            public bool down;
            private bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool noCorpse;

        public ChildLocator modelChildLocator => modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
    }

    public class ChildLocator : MonoBehaviour
    {
        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(pair => pair.name == childName).transform;

        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;

        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye;

        public Collider collider => GetComponent<Collider>();
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    /// <summary>
    /// Runs one entity state at a time. A state set as next is entered at the machine's next
    /// FixedUpdate, which it spends entering; it ticks from the one after.
    /// </summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        [NonSerialized] public EntityState state, nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(machine => machine.customName == customName);

        private void Start()
        {
            if (state == null && nextState == null) SetState(initialStateType.Create());
        }

        public void SetNextState(EntityState newState) => nextState = newState;

        public void SetNextStateToMain() => SetNextState(mainStateType.Create());

        public bool CanInterruptState(InterruptPriority priority) => nextState == null && (state == null || state.GetMinimumInterruptPriority() <= priority);

        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newState);
            return true;
        }

        private void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            else state?.FixedUpdate();
        }

        private void OnDestroy() => state?.OnExit();
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public GenericSkill secondaryBonusStockSkill => secondary;

        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
    }

    /// <summary>
    /// A skill slot: its family's default def or the highest-priority override, its stock and
    /// recharge.
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        [NonSerialized] public SkillDef skillDef;
        [NonSerialized] public int stock;
        [NonSerialized] public float rechargeStopwatch;
        [NonSerialized] private int bonusStockFromBody;
        [NonSerialized] private readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public int maxStock => skillDef.baseMaxStock + bonusStockFromBody;

        /// <summary>
        /// The game also scales the recharge by the body's cooldown reductions from items. Here
        /// only attackSpeedBuffsRestockSpeed changes it, dividing the base by attack speed, so 4 s
        /// at attack speed 2 gives 2 s.
        /// </summary>
        public float finalRechargeInterval => skillDef.attackSpeedBuffsRestockSpeed
            ? skillDef.baseRechargeInterval / GetComponent<CharacterBody>().attackSpeed
            : skillDef.baseRechargeInterval;

        public EntityStateMachine stateMachine => EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);

        private void Awake() => Assign();

        private void FixedUpdate()
        {
            if (stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Math.Min(stock + skillDef.rechargeStock, maxStock);
        }

        /// <summary>
        /// Enters the def's state on its machine when there is stock and the machine's state can
        /// be interrupted at the def's priority.
        /// </summary>
        public bool ExecuteIfReady()
        {
            EntityStateMachine machine = stateMachine;
            if (stock < skillDef.requiredStock || !machine || !machine.SetInterruptState(skillDef.activationState.Create(), skillDef.interruptPriority)) return false;
            stock -= skillDef.stockToConsume;
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            return true;
        }

        public void SetBonusStockFromBody(int newBonusStock)
        {
            bonusStockFromBody = newBonusStock;
            stock = Math.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Add((source, skillDef, priority));
            Assign();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Remove((source, skillDef, priority));
            Assign();
        }

        private void Assign()
        {
            SkillDef current = overrides.OrderByDescending(o => o.priority).Select(o => o.def).FirstOrDefault() ?? _skillFamily.defaultSkillDef;
            if (current == skillDef) return;
            skillDef = current;
            rechargeStopwatch = 0f;
            if (current.fullRestockOnAssign) stock = maxStock;
            stock = Math.Min(stock, maxStock);
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock, rechargeStock, requiredStock, stockToConsume;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign, dontAllowPastMaxStocks, mustKeyPress, beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill, canceledFromSprinting, cancelSprintingOnActivation, forceSprintDuringState, attackSpeedBuffsRestockSpeed;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants[defaultVariantIndex].skillDef;

        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }
    }
}

namespace On.RoR2
{
    /// <summary>
    /// The hook for CharacterBody.RecalculateStats: each hook gets the rest of the chain as orig.
    /// </summary>
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);

        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        private static hook_RecalculateStats hooks;

        public static event hook_RecalculateStats RecalculateStats
        {
            add => hooks += value;
            remove => hooks -= value;
        }

        internal static void Run(global::RoR2.CharacterBody self)
        {
            orig_RecalculateStats call = body => body.RecalculateStatsInternal();
            foreach (hook_RecalculateStats hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                orig_RecalculateStats inner = call;
                call = body => hook(inner, body);
            }
            call(self);
        }
    }
}
