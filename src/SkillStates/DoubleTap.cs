/*
 * A repeating primary attack that fires two projectiles per use from alternating muzzles. On the
 * authority, FixedUpdate fires the first shot on the first tick and the second once followupDelay
 * has passed. Each shot goes through FireProjectile, which picks the muzzle and animation layer
 * from animIndex and fireStep, applies aim assist and aims from the muzzle at whatever the aim ray
 * hits. Holding the primary past the effective part of the duration chains into a new DoubleTap
 * with animIndex flipped, so consecutive uses alternate between two gun pairs. animIndex travels
 * with the state's network serialization.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class DoubleTap : BaseSkillState
    {
        public static float damageCoefficient = 1.5f;
        public static float procCoefficient = 1f;
        public static float baseDuration = 1f;
        /// <summary>
        /// Fraction of duration after which a held button chains the next attack: 0.6 seconds at
        /// 1.0 attack speed.
        /// </summary>
        public static float effectiveDuration = 0.6f;
        /// <summary>
        /// Delay before the second shot, in seconds, not scaled by attack speed.
        /// </summary>
        public static float followupDelay = 0.1f;
        /// <summary>
        /// A static initializer, so it holds whatever primaryProjectile was when this class's
        /// statics were initialized.
        /// </summary>
        public static GameObject projectilePrefab = WisadelStaticValues.primaryProjectile;
        public static float force = 800f;
        public static float recoil = 3f;
        public static float range = 256f;

        private float duration;
        private bool firedFirst;
        private bool firedSecond;

        /// <summary>
        /// Indexed by animIndex * 2 + fireStep. animIndex 0 uses entries 0 and 1 and animIndex 1
        /// uses entries 2 and 3, in step with muzzleNames.
        /// </summary>
        private string[] animLayerNames = new string[] { "Gun1", "Gun4", "Gun2", "Gun3" };
        private string[] muzzleNames = new string[] { "GunPistolMuzzle", "GunStockMuzzle", "GunMagMuzzle", "GunChamberMuzzle" };
        private const int animVariations = 2;

        /// <summary>
        /// Chooses the gun pair and the attack animation; passed to the next chained state and sent
        /// over the network.
        /// </summary>
        private byte animIndex = 0; // 0 or 1
        /// <summary>
        /// Shots fired by this instance so far, 0 then 1.
        /// </summary>
        private int fireStep = 0;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;

            characterBody.SetAimTimer(1f);

            string animName = animIndex == 0 ? "Attack1" : "Attack2";
            PlayCrossfade("Attacking", animName, "Attack.playbackrate", 1f, 0.1f);
            Util.PlaySound("Play_PrimaryShoot", gameObject);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Firing and chaining are decided only on the authority. Other instances just play the
            // enter animation and sound.
            if (!isAuthority) return;

            if (!firedFirst)
            {
                FireProjectile();
                firedFirst = true;
            }
            if (!firedSecond && fixedAge >= followupDelay)
            {
                FireProjectile();
                firedSecond = true;
            }

            // A held button chains, not only a fresh press. This check comes before the
            // full-duration exit, so holding keeps attacking without returning to main.
            if (fixedAge >= duration * effectiveDuration && inputBank.skill1.down)
            {
                DoubleTap nextState = new DoubleTap();
                // Wraps 0 to 1 to 0, so consecutive chained attacks alternate gun pairs.
                animIndex++;
                if (animIndex >= animVariations) animIndex = 0;
                nextState.animIndex = animIndex;

                outer.SetNextState(nextState);
            }
            else if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireProjectile()
        {
            if (!isAuthority) return;

            string animLayerName = animLayerNames[(animIndex * 2) + fireStep];
            Transform muzzleTransform = GetModelChildLocator().FindChild(muzzleNames[(animIndex * 2) + fireStep]);

            PlayAnimation(animLayerName, "GunAttack", "Attack.playbackrate", 1.0f, 0f);
            fireStep += 1;

            Ray baseAimRay = GetAimRay();
            // Adjusts the ray in place before the target point is picked.
            TrajectoryAimAssist.ApplyTrajectoryAimAssist(ref baseAimRay, projectilePrefab, gameObject, 1f);

            float aimRange = 1000f;
            // If the raycast misses, the target is the point 1000 units along the assisted ray.
            Vector3 targetPoint = baseAimRay.GetPoint(aimRange);
            if (Util.CharacterRaycast(gameObject, baseAimRay, out var hit, aimRange, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
            {
                targetPoint = hit.point;
            }

            // Aiming from the muzzle at the hit point makes shots from offset muzzles converge on
            // the crosshair target.
            Vector3 directionToTarget = (targetPoint - muzzleTransform.position).normalized;

            ProjectileManager.instance.FireProjectile(projectilePrefab, muzzleTransform.position, Util.QuaternionSafeLookRotation(directionToTarget), gameObject, damageCoefficient * damageStat, force, RollCrit());
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written as a byte to match ReadByte in OnDeserialize.
            writer.Write(animIndex);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            animIndex = reader.ReadByte();
        }
    }
}
