// Stand-in for the game's content: content packs, catalogs, defs, language, assets, achievements, runs and AI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs { }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output;
    }

    public class FinalizeAsyncArgs { }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        internal static List<IContentPackProvider> Collect()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            return providers;
        }
    }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();

        public int Length => assets.Count;

        public void Add(T[] newAssets) => assets.AddRange(newAssets);

        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<Skills.SkillDef> skillDefs = new NamedAssetCollection<Skills.SkillDef>();
        public readonly NamedAssetCollection<Skills.SkillFamily> skillFamilies = new NamedAssetCollection<Skills.SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
    }
}

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
    }

    public static class BodyCatalog
    {
        public static BodyIndex FindBodyIndex(string bodyName) =>
            (BodyIndex)StandIn.Game.content.bodyPrefabs.ToList().FindIndex(body => body.name == bodyName);

        public static GameObject FindBodyPrefab(string bodyName) =>
            StandIn.Game.content.bodyPrefabs.FirstOrDefault(body => body.name == bodyName) ?? StandIn.GameAssets.Load("Prefabs/CharacterBodies/" + bodyName) as GameObject;
    }

    public static class MasterCatalog
    {
        public static GameObject FindMasterPrefab(string masterName) => StandIn.Game.content.masterPrefabs.FirstOrDefault(master => master.name == masterName);
    }

    public static class Language
    {
        public static string GetString(string token) => R2API.LanguageAPI.tokens.TryGetValue(token, out string text) ? text : token;
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => StandIn.GameAssets.Load(path) as T;
    }

    public enum AsyncReferenceHandleUnloadType { AtWill, OnSceneUnload, Preload }

    public static class AssetAsyncReferenceManager<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// The load completes at the end of the frame.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAsset(AssetReferenceT<T> assetReference, AsyncReferenceHandleUnloadType unloadType) =>
            new AsyncOperationHandle<T>(StandIn.GameAssets.Load(assetReference.AssetGUID) as T, false);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;

        /// <summary>
        /// prerequisiteAchievementIdentifier, lunarCoinReward and serverTrackerType are dropped
        /// here, whereas the game's attribute keeps them.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
        }
    }

    public class Run : MonoBehaviour
    {
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        /// <summary>
        /// The run argument is always null in this stub; the game passes the run that ended.
        /// </summary>
        internal static void GameOver(RunReport report) => onClientGameOverGlobal?.Invoke(null, report);
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
        public RuleBook ruleBook;
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }

    public class RuleBook
    {
        internal DifficultyIndex difficulty;

        public DifficultyIndex FindDifficulty() => difficulty;
    }

    public class DifficultyDef
    {
        public float scalingValue;
    }

    /// <summary>
    /// Drizzle scales 1, Rainstorm 2, Monsoon 3.
    /// </summary>
    public static class DifficultyCatalog
    {
        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) => new DifficultyDef { scalingValue = (int)difficultyIndex + 1 };
    }
}

namespace RoR2.Achievements
{
    /// <summary>
    /// Installed for the local user; told when the local user's body meets its body requirement.
    /// </summary>
    public abstract class BaseAchievement
    {
        internal string unlockableRewardIdentifier;
        internal bool meetsBodyRequirement;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public virtual void OnBodyRequirementMet() { }

        public virtual void OnBodyRequirementBroken() { }

        public void Grant() => StandIn.Game.Unlock(unlockableRewardIdentifier);
    }
}

namespace RoR2.CharacterAI
{
    /// <summary>
    /// Picks the nearest body of another team, then the first enabled driver whose conditions
    /// hold; aims, moves and presses its button as the driver says.
    /// </summary>
    public class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime, aimVectorMaxSpeed;
        [NonSerialized] public CharacterBody currentEnemy;
        [NonSerialized] private AISkillDriver driver, lastDriver;
        [NonSerialized] private float driverTimer;
        [NonSerialized] private bool tapDown;

        /// <summary>
        /// aimVectorDampTime and aimVectorMaxSpeed are not used, so the aim direction jumps
        /// straight to its target rather than turning smoothly as in the game, and movement heads
        /// straight at the target with no node graph.
        /// </summary>
        private void FixedUpdate()
        {
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master.GetBody();
            if (!body || !body.healthComponent.alive) return;
            currentEnemy = Scene.All<CharacterBody>()
                .Where(other => other.healthComponent.alive && other.teamComponent.teamIndex != body.teamComponent.teamIndex)
                .OrderBy(other => Vector3.Distance(other.transform.position, body.transform.position))
                .FirstOrDefault();
            driverTimer -= Time.fixedDeltaTime;
            if (driverTimer <= 0f || !driver || !driver.enabled)
            {
                driver = ChooseDriver(body);
                lastDriver = driver ?? lastDriver;
                driverTimer = driver && driver.driverUpdateTimerOverride >= 0f ? driver.driverUpdateTimerOverride : 0.2f;
            }
            CharacterBody target = !driver ? null
                : driver.moveTargetType == AISkillDriver.TargetType.CurrentLeader ? master.minionOwnership.ownerMaster?.GetBody() : currentEnemy;
            Vector3 move = Vector3.zero;
            bool down = false;
            if (target)
            {
                Vector3 toTarget = target.transform.position - body.transform.position;
                toTarget = new Vector3(toTarget.x, 0f, toTarget.z).normalized;
                switch (driver.movementType)
                {
                    case AISkillDriver.MovementType.ChaseMoveTarget: move = toTarget; break;
                    case AISkillDriver.MovementType.FleeMoveTarget: move = -toTarget; break;
                    case AISkillDriver.MovementType.StrafeMovetarget: move = Vector3.Cross(Vector3.up, toTarget); break;
                }
                move *= driver.moveInputScale;
                if (driver.aimType == AISkillDriver.AimType.MoveDirection && move != Vector3.zero) body.inputBank.aimDirection = move.normalized;
                else if (driver.aimType != AISkillDriver.AimType.None) body.inputBank.aimDirection = (target.corePosition - body.inputBank.aimOrigin).normalized;
                tapDown = !tapDown;
                down = driver.buttonPressType == AISkillDriver.ButtonPressType.Hold || driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous && tapDown;
            }
            body.inputBank.moveVector = move;
            for (SkillSlot slot = SkillSlot.Primary; slot <= SkillSlot.Special; slot++) body.inputBank.Push(slot, down && driver.skillSlot == slot);
        }

        /// <summary>
        /// Only enabled, noRepeat, the skill slot, requireSkillReady and the distance range decide
        /// here; the health-fraction, line-of-sight, on-ground, maxTimesSelected and equipment
        /// conditions are ignored, though the game's AI tests them.
        /// </summary>
        private AISkillDriver ChooseDriver(CharacterBody body)
        {
            if (!currentEnemy) return null;
            float distance = Vector3.Distance(currentEnemy.transform.position, body.transform.position);
            SkillLocator skills = body.skillLocator;
            foreach (AISkillDriver candidate in GetComponents<AISkillDriver>())
            {
                GenericSkill skill = candidate.skillSlot == SkillSlot.Primary ? skills.primary
                    : candidate.skillSlot == SkillSlot.Secondary ? skills.secondary
                    : candidate.skillSlot == SkillSlot.Utility ? skills.utility
                    : candidate.skillSlot == SkillSlot.Special ? skills.special : null;
                if (!candidate.enabled || candidate.noRepeat && candidate == lastDriver || candidate.skillSlot != SkillSlot.None && !skill) continue;
                if (candidate.requireSkillReady && skill && skill.stock < skill.skillDef.requiredStock) continue;
                if (distance >= candidate.minDistance && distance <= candidate.maxDistance) return candidate;
            }
            return null;
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public string customName;
        public SkillSlot skillSlot;
        public Skills.SkillDef requiredSkill;
        public bool requireSkillReady, requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity, maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity, maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS, selectionRequiresOnGround, selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS, activationRequiresAimTargetLoS, activationRequiresAimConfirmation;
        public MovementType movementType;
        public float moveInputScale = 1f;
        public AimType aimType;
        public bool ignoreNodeGraph, shouldSprint, shouldFireEquipment;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection, noRepeat;
        public AISkillDriver nextHighPriorityOverride;

        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }

        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }

        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }

        public enum ButtonPressType { Hold, Abstain, TapContinuous }
    }
}

namespace RoR2.Navigation
{
    public class NodeGraph : ScriptableObject { }
}

namespace RoR2.Audio
{
    public class NetworkSoundEventDef : ScriptableObject { }
}

namespace RoR2.Orbs
{
    public class OrbManager : MonoBehaviour { }
}
