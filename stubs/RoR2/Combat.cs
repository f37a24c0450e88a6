// Stand-in for the game's combat: damage, blasts, bullets, projectiles, effects, sounds and visual-only parts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType { Generic = 0 }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position;
        public DamageTypeCombo damageType;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody, attackerBody;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            victimBody = victim.body;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    }

    public struct LayerIndex
    {
        public int intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = LayerMask.NameToLayer("World") };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = LayerMask.NameToLayer("EntityPrecise") };

        public LayerMask mask => 1 << intVal;
    }

    /// <summary>
    /// Hits each enemy body once, through its nearest hurtbox within the radius.
    /// </summary>
    public class BlastAttack
    {
        public GameObject attacker, inflictor;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;

        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public float distance;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        /// <summary>
        /// falloffModel, bonusForce and attackerFiltering are never read here, so every body in
        /// range takes the full damage and no push; in the game, Linear and SweetSpot falloff lower
        /// the damage of hits farther from the centre.
        /// </summary>
        public Result Fire()
        {
            var hits = new List<HitPoint>();
            foreach (HurtBox hurtBox in Scene.All<HurtBox>())
            {
                HealthComponent health = hurtBox.healthComponent;
                if (!health || !health.alive || health.body.teamComponent.teamIndex == teamIndex || !hurtBox.collider) continue;
                var (min, max) = hurtBox.collider.Bounds(0f);
                var closest = new Vector3(Math.Max(min.x, Math.Min(position.x, max.x)), Math.Max(min.y, Math.Min(position.y, max.y)), Math.Max(min.z, Math.Min(position.z, max.z)));
                float distance = Vector3.Distance(closest, position);
                int same = hits.FindIndex(hit => hit.hurtBox.healthComponent == health);
                if (distance > radius || same >= 0 && hits[same].distance <= distance) continue;
                if (same >= 0) hits.RemoveAt(same);
                hits.Add(new HitPoint { hurtBox = hurtBox, hitPosition = closest, distance = distance });
            }
            foreach (HitPoint hit in hits)
            {
                hit.hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = crit ? baseDamage * 2f : baseDamage,
                    crit = crit,
                    position = hit.hitPosition,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
            return new Result { hitCount = hits.Count, hitPoints = hits.ToArray() };
        }
    }

    /// <summary>
    /// Hits what lies along its ray, nearest first, each body once; the hit callback's answer
    /// says whether the bullet goes on.
    /// </summary>
    public class BulletAttack
    {
        public GameObject owner, weapon, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public uint bulletCount = 1u;
        public float damage, procCoefficient = 1f, minSpread, maxSpread, force, radius, maxDistance = 200f;
        public bool isCrit;
        public string muzzleName;
        public LayerMask stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public HitCallback hitCallback = defaultHitCallback;

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public struct BulletHit
        {
            public HurtBox hitHurtBox;
            public Collider collider;
            public Vector3 point;
        }

        /// <summary>
        /// Damages an enemy's hurtbox, shows the hit effect, and lets the bullet go on past what
        /// is not in its stopper mask.
        /// </summary>
        public static readonly HitCallback defaultHitCallback = (BulletAttack attack, ref BulletHit hit) =>
        {
            HealthComponent health = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : null;
            if (health && health.body.teamComponent.teamIndex != attack.owner.GetComponent<TeamComponent>().teamIndex)
            {
                health.TakeDamage(new DamageInfo
                {
                    attacker = attack.owner,
                    inflictor = attack.weapon,
                    damage = attack.isCrit ? attack.damage * 2f : attack.damage,
                    crit = attack.isCrit,
                    position = hit.point,
                    procCoefficient = attack.procCoefficient
                });
            }
            if (attack.hitEffectPrefab) EffectManager.SpawnEffect(attack.hitEffectPrefab, new EffectData { origin = hit.point }, true);
            int layer = hit.collider ? hit.collider.gameObject.layer : LayerIndex.world.intVal;
            return (attack.stopperMask & (1 << layer)) == 0;
        };

        /// <summary>
        /// Every bullet of bulletCount follows the same aimVector, because minSpread, maxSpread and
        /// force are not used here; the game spreads each bullet within that range and pushes what
        /// it hits.
        /// </summary>
        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++)
            {
                var hitBodies = new HashSet<HealthComponent>();
                foreach (RaycastHit raycastHit in Physics.RaycastAll(new Ray(origin, aimVector), maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, radius))
                {
                    HurtBox hurtBox = raycastHit.collider ? raycastHit.collider.GetComponent<HurtBox>() : null;
                    if (hurtBox && (!hurtBox.healthComponent.alive || hurtBox.healthComponent.gameObject == owner || !hitBodies.Add(hurtBox.healthComponent))) continue;
                    var hit = new BulletHit { hitHurtBox = hurtBox, collider = raycastHit.collider, point = raycastHit.point };
                    if (!hitCallback(this, ref hit)) break;
                }
            }
        }
    }

    public static class Util
    {
        /// <summary>
        /// Only logs the event name and returns 0; the game posts the event to the Wwise sound
        /// engine on the object and returns the id of the playing sound.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            StandIn.Game.Log("sound " + soundString);
            return 0u;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);

        /// <summary>
        /// effectOriginMaster is ignored, so the master's luck never adds rerolls as it does in the
        /// game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;

        /// <summary>
        /// A raycast that passes through the hurtboxes of the given body.
        /// </summary>
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = Physics.RaycastAll(ray, maxDistance, layerMask, 0f)
                .Where(hit => !hit.collider || hit.collider.GetComponent<HurtBox>()?.healthComponent.gameObject != bodyObject).ToList();
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }
    }

    public static class TrajectoryAimAssist
    {
        /// <summary>
        /// Empty in this stub, so the ray is left as given; in the game this can bend the aim
        /// toward a target.
        /// </summary>
        public static void ApplyTrajectoryAimAssist(ref Ray aimRay, GameObject projectilePrefab, GameObject owner, float strength) { }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
    }

    public class EffectDef
    {
        public readonly GameObject prefab;

        public EffectDef(GameObject prefab) => this.prefab = prefab;
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
        public bool parentToReferencedTransform, positionAtReferencedTransform;
    }

    public class EffectManagerHelper : MonoBehaviour { }

    /// <summary>
    /// Spawns only the effects that a content pack registered, and plays their sound.
    /// </summary>
    public static class EffectManager
    {
        /// <summary>
        /// transmit is ignored and the effect spawns only locally, where in the game a true value
        /// also sends it to the other clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) => Spawn(effectPrefab, effectData.origin, effectData.rotation);

        /// <summary>
        /// Instantiates a new object on each call instead of taking one from a pool as the game
        /// does.
        /// </summary>
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject prefab, Vector3 position, Quaternion rotation) =>
            Spawn(prefab, position, rotation)?.AddComponent<EffectManagerHelper>();

        private static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (!StandIn.Game.content.effectDefs.Any(def => def.prefab == prefab))
            {
                Debug.LogError("EffectManager: " + (prefab ? prefab.name : "null") + " is not a registered effect.");
                return null;
            }
            GameObject effect = UnityEngine.Object.Instantiate(prefab, position, rotation);
            StandIn.Game.Log($"effect {prefab.name} at {position}");
            string sound = effect.GetComponent<EffectComponent>()?.soundName;
            if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, effect);
            return effect;
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        [NonSerialized] private float age;

        public void SetDuration(float duration) => this.duration = duration;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    [Serializable]
    public struct Wave
    {
        public float amplitude, frequency;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float radius, duration;
    }

    public class LightIntensityCurve : MonoBehaviour
    {
        public AnimationCurve curve;
        public float timeMax;
    }

    public class TemporaryVisualEffect : MonoBehaviour
    {
        public Transform visualTransform, parentTransform;
        public HealthComponent healthComponent;
        public VisualState visualState;
        public float radius;

        public enum VisualState { Enter, Exit }
    }

    public class Billboard : MonoBehaviour { }

    public class DetachTrailOnDestroy : MonoBehaviour
    {
        public TrailRenderer[] targetTrailRenderers;
    }

    public class BlueprintController : MonoBehaviour
    {
        public Renderer[] renderers = new Renderer[0];
    }

    public class AimAnimator : MonoBehaviour { }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObject rootObject;
        public UnlockableDef unlockableDef;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];

        [Serializable]
        public struct KeyAssetRuleGroup { }
    }
}

namespace RoR2.Projectile
{
    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Puts the projectile in the scene with its owner, the owner's team, damage and crit.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit)
        {
            GameObject projectile = UnityEngine.Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            projectile.GetComponent<TeamFilter>().teamIndex = owner.GetComponent<TeamComponent>().teamIndex;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.crit = crit;
            StandIn.Game.Log($"projectile {prefab.name} from {position} for {damage:0.##}");
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        [NonSerialized] public GameObject owner;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        [NonSerialized] public float damage;
        [NonSerialized] public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileGhostController : MonoBehaviour { }

    /// <summary>
    /// Flies forward at its speed; at the end of its lifetime it explodes, or else goes.
    /// </summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float lifetime = 5f, desiredForwardSpeed;
        [NonSerialized] private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            if (age < lifetime) return;
            ProjectileImpactExplosion explosion = GetComponent<ProjectileImpactExplosion>();
            if (explosion) explosion.Explode();
            else Destroy(gameObject);
        }
    }

    /// <summary>
    /// Explodes when its collider meets an enemy hurtbox on its way: a blast with the projectile
    /// as inflictor, OnProjectileExplosion, the impact effect.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect;
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        [NonSerialized] private Vector3 lastPosition;
        [NonSerialized] private bool exploded;

        public event Action<BlastAttack, BlastAttack.Result> OnProjectileExplosion;

        public void SetExplosionRadius(float radius) => blastRadius = radius;

        private void Start() => lastPosition = transform.position;

        private void FixedUpdate()
        {
            Vector3 path = transform.position - lastPosition;
            float radius = GetComponentInChildren<SphereCollider>()?.radius ?? 0f;
            TeamIndex team = GetComponent<TeamFilter>().teamIndex;
            RaycastHit hit = Physics.RaycastAll(new Ray(lastPosition, path), path.magnitude, LayerIndex.entityPrecise.mask, radius).FirstOrDefault(h =>
            {
                HealthComponent health = h.collider.GetComponent<HurtBox>()?.healthComponent;
                return health && health.alive && health.body.teamComponent.teamIndex != team;
            });
            lastPosition = transform.position;
            if (!hit.collider) return;
            transform.position = hit.point;
            Explode();
        }

        internal void Explode()
        {
            if (exploded) return;
            exploded = true;
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            var blast = new BlastAttack
            {
                attacker = GetComponent<ProjectileController>().owner,
                inflictor = gameObject,
                position = transform.position,
                radius = blastRadius,
                baseDamage = projectileDamage.damage * blastDamageCoefficient,
                crit = projectileDamage.crit,
                procCoefficient = blastProcCoefficient,
                damageType = projectileDamage.damageType,
                teamIndex = GetComponent<TeamFilter>().teamIndex
            };
            BlastAttack.Result result = blast.Fire();
            OnProjectileExplosion?.Invoke(blast, result);
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, rotation = transform.rotation }, true);
            Destroy(gameObject);
        }
    }
}

public class AkEvent : MonoBehaviour { }

public class AkGameObj : MonoBehaviour { }

namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : MonoBehaviour
    {
        public Speed speed;
        public float slowRotationSpeed, fastRotationSpeed;

        public enum Speed { Stop, Slow, Fast }
    }
}
