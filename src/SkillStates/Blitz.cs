/*
 * Fires one heavy projectile as the skill starts, then holds the character in this state for a
 * time scaled by attack speed. On the first FixedUpdate, FireProjectile raycasts along the aim to
 * find a target point and passes it to the character's WisadelComponent. On the authority only, it
 * then launches the special projectile from the gun's chamber muzzle toward that point and pushes
 * the character backward. The state returns to main once fixedAge reaches the scaled duration.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class Blitz : BaseSkillState
    {
        /// <summary>
        /// Damage is this multiple of the body's damage stat, so a damage stat of 12 gives 180.
        /// </summary>
        public static float damageCoefficient = 15f;
        public static float procCoefficient = 1f;
        public static float baseDuration = 2f;
        public static float followupDelay = 0.1f;
        public static float recoil = 15f;
        public static float range = 256f;

        /// <summary>
        /// baseDuration divided by attack speed: 2 seconds at 1.0 attack speed, 1 second at 2.0.
        /// </summary>
        private float duration;
        /// <summary>
        /// Ensures the projectile is fired on the first tick only, not on every FixedUpdate.
        /// </summary>
        private bool firedFirst;

        private WisadelMod.Survivors.Wisadel.Components.WisadelComponent wisadelComponent = null;

            public override void OnEnter()
        {
            base.OnEnter();
            wisadelComponent = characterBody.GetComponent<WisadelMod.Survivors.Wisadel.Components.WisadelComponent>();
            duration = baseDuration / attackSpeedStat;

            characterBody.SetAimTimer(2f);
            PlayAnimation("Rifle", "RifleShoot", "Attack.playbackrate", 1f, 0f);
            Util.PlaySound("Play_BlitzShoot", gameObject);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!firedFirst)
            {
                FireProjectile();
                firedFirst = true;
            }
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireProjectile()
        {
            Ray aimRay = GetAimRay();

            Vector3 targetPosition;
            // A hit on world geometry or a precise entity hurtbox within 1000 units sets the
            // target. A miss falls back to the point 1000 units along the aim ray.
            if (Util.CharacterRaycast(gameObject, aimRay, out RaycastHit raycastHit, 1000f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
            {
                targetPosition = raycastHit.point;
            }
            else
            {
                targetPosition = aimRay.origin + (aimRay.direction * 1000f);
            }

            // Runs before the authority check, so every instance running this state forwards the
            // target point to the component.
            wisadelComponent.CoordinateAttack(targetPosition);

            if (!isAuthority) return;
            Transform muzzleTransform = GetModelChildLocator().FindChild("GunChamberMuzzle");

            // Aiming from the muzzle toward the hit point, rather than along the camera ray, makes
            // the shot converge on what the crosshair covers despite the muzzle's offset.
            Vector3 directionToTarget = (targetPosition - muzzleTransform.position).normalized;

            ProjectileManager.instance.FireProjectile(WisadelStaticValues.specialProjectile, muzzleTransform.position, Util.QuaternionSafeLookRotation(directionToTarget), gameObject, damageCoefficient * damageStat, 0f, RollCrit());

            if (characterMotor != null)
            {
                // Recoil acts opposite to the shot. Firing level straight ahead with recoil 15
                // removes 15 units per second of forward speed.
                characterMotor.velocity -= directionToTarget * recoil;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
