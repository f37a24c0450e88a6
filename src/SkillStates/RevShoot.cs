/*
 * Fires a single instant hitscan shot from the model's Peak child, then returns to the main state
 * within OnEnter. Fire spawns a muzzle effect and a pooled beam that travels toward the aim ray's
 * hit point or far end on every instance. On the authority it also fires a BulletAttack. Its hit
 * callback keeps the default hit handling, redirects the beam to the struck body, and adds the
 * mark debuff with its visual.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System;
using EntityStates;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class RevShoot : BaseSkillState
    {
        public static float damageCoefficient = 2f;
        public static float maxDistance = 1000f;
        public static float beamTravelDuration = 0.15f;

        private Transform muzzleTransform;
        private GameObject beam;

        public override void OnEnter()
        {
            base.OnEnter();

            // If no Peak child is found, the state logs an error and exits without firing.
            ChildLocator childLocator = GetModelTransform().GetComponentInChildren<ChildLocator>();
            if (childLocator != null)
            {
                muzzleTransform = childLocator.FindChild("Peak");
            }

            if (muzzleTransform == null)
            {
                Debug.LogError("RevShoot: Could not find Peak!");
            }
            else
            {
                Fire();
            }

            // Runs whether or not Fire ran, so the state never lasts beyond OnEnter.
            outer.SetNextStateToMain();
        }

        private void Fire()
        {
            Ray aimRay = GetAimRay();
            // The beam ends at the ray's far end or at the hit point.
            Vector3 endPoint = aimRay.GetPoint(maxDistance);

            var aimQuaternion = Util.QuaternionSafeLookRotation(aimRay.direction);

            // Only world geometry and precise entity hurtboxes can shorten the beam.
            if (Util.CharacterRaycast(gameObject, aimRay, out var hit, maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
            {
                endPoint = hit.point;
            }

            EffectManager.SpawnEffect(WisadelStaticValues.revMuzzleEffect, new EffectData
            {
                origin = muzzleTransform.position,
                rotation = aimQuaternion
            }, true);

            beam = EffectManager.GetAndActivatePooledEffect(WisadelStaticValues.revBeamEffect, muzzleTransform.position, aimQuaternion).gameObject;
            // Starts the beam toward the end point; OnHit may retarget it to the victim.
            beam.GetComponent<WisadelMod.Survivors.Wisadel.Components.LerpToPos>().StartMovingTo(endPoint, 256f);

            // The effects play on every instance, but the bullet that deals damage is fired only
            // by the authority.
            if (!isAuthority) return;

            // Zero spread and radius make one exact line from the muzzle along the raw aim
            // direction, up to maxDistance.
            BulletAttack attack = new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = muzzleTransform.position,
                aimVector = aimRay.direction,
                bulletCount = 1,
                damage = damageCoefficient * damageStat,
                procCoefficient = 1f,
                minSpread = 0f,
                maxSpread = 0f,
                force = 0f,
                radius = 0f,
                maxDistance = maxDistance,
                hitEffectPrefab = WisadelStaticValues.revHitEffect,
                isCrit = RollCrit(),
                muzzleName = "Peak"
            };

            attack.hitCallback = OnHit;

            attack.Fire();

            Util.PlaySound("Play_RevShoot", gameObject);
        }

        private bool OnHit(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo)
        {
            // Keeps the standard damage handling and its return value, and adds the mark on top.
            bool result = BulletAttack.defaultHitCallback(bulletAttack, ref hitInfo);

            if (hitInfo.hitHurtBox != null)
            {
                var healthComponent = hitInfo.hitHurtBox.healthComponent;
                // Retargets the beam to the struck body's transform.
                beam.GetComponent<WisadelMod.Survivors.Wisadel.Components.LerpToPos>().StartMovingTo(healthComponent.transform, 256f);

                if (healthComponent != null)
                {
                    // Adds the mark for markDuration seconds, then attaches its visual.
                    healthComponent.body.AddTimedBuff(WisadelStaticValues.markDebuff, WisadelStaticValues.markDuration);

                    AttachDebuffVisual(healthComponent);
                }
            }

            return result;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        private void AttachDebuffVisual(HealthComponent healthComponent)
        {
            Transform victimTransform = healthComponent.gameObject.transform;
            // A new visual is instantiated and parented to the victim on each such hit. It is set
            // to its Enter state, tied to the victim's health component, and sized to the body's
            // radius.
            GameObject visualEffect = UnityEngine.Object.Instantiate(WisadelStaticValues.markVisual, victimTransform.position, victimTransform.rotation);
            visualEffect.transform.SetParent(victimTransform);

            var body = victimTransform.GetComponent<CharacterBody>();
            TemporaryVisualEffect temporaryVisualEffect = visualEffect.GetComponent<TemporaryVisualEffect>();
            temporaryVisualEffect.parentTransform = body.coreTransform;
            temporaryVisualEffect.visualState = TemporaryVisualEffect.VisualState.Enter;
            temporaryVisualEffect.healthComponent = healthComponent;
            temporaryVisualEffect.radius = body.radius;
        }
    }
}
