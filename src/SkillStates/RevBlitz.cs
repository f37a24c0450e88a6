/*
 * Fires one instant hitscan shot from the model's "Peak" child toward targetPos, then returns to
 * the main state. The muzzle flash and a pooled beam play wherever this state runs, but only the
 * authority fires the BulletAttack. Its hit callback sends the beam to the struck body and marks
 * that body. targetPos must be set before entry and is synced through OnSerialize/OnDeserialize.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using WisadelMod.Survivors.Wisadel.Components;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class RevBlitz : BaseSkillState
    {
        public static float damageCoefficient = 4f;
        /// <summary>
        /// Caps both the visual raycast and the bullet, so the beam's end and the hit range agree.
        /// </summary>
        public static float maxDistance = 1000f;
        public static float beamTravelDuration = 0.15f;

        private Transform muzzleTransform;
        
        private GameObject beam;
        
        /// <summary>
        /// World point that the caller assigns before entry; the aim direction is muzzle to this
        /// point.
        /// </summary>
        public Vector3 targetPos;

        public override void OnEnter()
        {
            base.OnEnter();
            
            ChildLocator childLocator = GetModelTransform().GetComponentInChildren<ChildLocator>();
            if (childLocator != null) muzzleTransform = childLocator.FindChild("Peak");
            if (muzzleTransform == null)
            {
                Debug.LogError("RevShoot: Could not find Peak!");
            }
            else
            {
                Fire();
            }
            
            // Runs whether or not Peak was found, so the state lasts only one enter.
            outer.SetNextStateToMain();
        }

        private void Fire()
        {
            Ray aimRay = new Ray(muzzleTransform.position, (targetPos - muzzleTransform.position).normalized);
            
            Vector3 endPos = aimRay.GetPoint(maxDistance);
            Quaternion quaternion = Util.QuaternionSafeLookRotation(aimRay.direction);
            // This raycast only places the beam's end point: world geometry or precise entity
            // hurtboxes stop it, and a miss leaves the end a full 1000 units out.
            if (Util.CharacterRaycast(gameObject, aimRay, out var hitInfo, maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
            {
                endPos = hitInfo.point;
            }

            EffectManager.SpawnEffect(WisadelStaticValues.revMuzzleEffect, new EffectData
            {
                origin = muzzleTransform.position,
                rotation = quaternion
            }, true);
            
            beam = EffectManager.GetAndActivatePooledEffect(WisadelStaticValues.revBlitzBeamEffect, muzzleTransform.position, quaternion).gameObject;
            beam.GetComponent<LerpToPos>().StartMovingTo(endPos, 256f);

            // Non-authority copies stop here: they show the flash and beam but deal no damage.
            if (!isAuthority) return;

            var bullet = new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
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
            bullet.hitCallback = OnHit;
            bullet.Fire();
            
            Util.PlaySound("Play_RevShoot", gameObject);
        }

        private bool OnHit(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo)
        {
            // Keeps the default hit handling (damage, hit effect) and passes its result back
            // unchanged.
            bool result = BulletAttack.defaultHitCallback(bulletAttack, ref hitInfo);

            if (hitInfo.hitHurtBox != null)
            {
                var target = hitInfo.hitHurtBox.healthComponent;
                // Swaps the fixed end point for the target's transform, so the beam follows the
                // body.
                beam.GetComponent<LerpToPos>().StartMovingTo(target.transform, 256f);
                WisadelStaticValues.AddMarkTo(target.body, characterBody);
            }

            return result;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
        
        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must match the read order in OnDeserialize, after the base data.
            writer.Write(targetPos);
        }
        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            targetPos = reader.ReadVector3();
        }
    }
}
