/*
 * Performs a short arcing dash that drops three bombs along the way. OnEnter reads aim and
 * movement input once to pick a flat forward or backward direction and a lift direction tilted
 * sideways by strafing, then plays the dash animation, grants brief invincibility on the server
 * and attaches a smoke trail. FixedUpdate fires bombs through WisadelStaticValues.FireBomb at the
 * start, midpoint and end of the dash, and each tick rewrites the motor velocity from an eased
 * blend of the arc speeds. The two directions are written into and read back from the state's
 * network serialization.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using System;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class BlitzAndWeave : BaseSkillState
    {
        private Vector3 forwardDirection;
        private Vector3 raiseDirection;
        private Vector3 attackPos;

        /// <summary>
        /// Dash length in seconds; it is not scaled by attack speed.
        /// </summary>
        public static float duration = 0.5f;

        public static float arcRaiseInitial = WisadelStaticValues.arcRaiseInitial;
        public static float arcRaiseFinal = WisadelStaticValues.arcRaiseFinal;
        public static float arcForwardInitial = WisadelStaticValues.arcForwardInitial;
        public static float arcForwardFinal = WisadelStaticValues.arcForwardFinal;
        public static float arcRaiseExp = WisadelStaticValues.arcRaiseExp;
        public static float arcForwardExp = WisadelStaticValues.arcForwardExp;
        /// <summary>
        /// The camera starts at the Commando dodge FOV and eases back to 60 over the dash.
        /// </summary>
        public static float dodgeFOV = EntityStates.Commando.DodgeState.dodgeFOV;

        /// <summary>
        /// Set when movement input points away from the aim; it changes both the velocity formula
        /// and the lift.
        /// </summary>
        private bool backwards;
        /// <summary>
        /// Counts bombs dropped, so each of the three thresholds in FixedUpdate fires once.
        /// </summary>
        private int shotsFired;
        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            animator = GetModelAnimator();

            shotsFired = 0;
            // Calculate directions
            Vector3 aimDirection = inputBank ? inputBank.aimDirection : transform.forward;
            // Flattening the aim removes pitch, so looking up or down does not tilt the dash.
            aimDirection.y = 0f;
            aimDirection.Normalize();

            // Cross(up, aim) gives the horizontal right-hand direction; for an aim along +Z it is
            // +X.
            Vector3 rightDirection = Vector3.Cross(Vector3.up, aimDirection).normalized;

            Vector3 moveVector = Vector3.zero;
            // Only the authority reads movement input. Other instances keep a zero vector here.
            if (isAuthority && inputBank != null) moveVector = inputBank.moveVector;

            float forwardDot = Vector3.Dot(moveVector, aimDirection);
            float rightDot = Vector3.Dot(moveVector, rightDirection);

            // Input whose squared length is under 0.01 counts as a forward dash.
            if (moveVector.sqrMagnitude < 0.01f) forwardDot = 1f;

            backwards = forwardDot < 0f;
            forwardDirection = backwards ? -aimDirection : aimDirection;

            raiseDirection = Vector3.up;
            if (Mathf.Abs(rightDot) > 0.01f)
            {
                // A full strafe right (rightDot 1) rolls the lift -90 degrees about the aim axis,
                // turning up into the right-hand direction. A rightDot of 0.5 gives a 45-degree
                // tilt.
                float rollAngle = -rightDot * 90f;
                raiseDirection = Quaternion.AngleAxis(rollAngle, aimDirection) * Vector3.up;
            }

            if (backwards)
            {
                // With no strafe this leaves a zero lift, so a straight backward dash stays level.
                raiseDirection.y = 0f; // no underground
            }

            attackPos = GetAimRay().origin + (aimDirection * (((arcForwardInitial + arcForwardFinal) / 2) * moveSpeedStat * duration));

            // Animation based on direction
            string animName = "DashLeft";
            // DashRight plays for rightward input while moving forward or leftward input while
            // moving backward. Every other case, including no strafe, plays DashLeft.
            if ((rightDot > 0 && forwardDot >= 0f) || (rightDot < 0 && forwardDot < 0)) animName = "DashRight";

            PlayAnimation("Dash", animName);
            Util.PlaySound("Play_Dash", gameObject);

            if (NetworkServer.active)
            {
                // Invincibility lasts half the dash, 0.25 seconds at the default duration. The
                // buff is added only on the server.
                characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.5f * duration);
            }

            EffectData smokeEffectData = new EffectData
            {
                origin = characterBody.mainHurtBox.transform.position,
                rotation = characterBody.mainHurtBox.transform.rotation
            };
            GameObject smokeTrailEffect = EffectManager.GetAndActivatePooledEffect(WisadelStaticValues.smokeTrailEffect, smokeEffectData.origin, smokeEffectData.rotation).gameObject;
            // Parenting keeps the pooled trail on the hurtbox as the body moves.
            smokeTrailEffect.transform.SetParent(characterBody.mainHurtBox.transform, true);
        }

        private void FireProjectile()
        {
            // Non-authority instances, or a missing bomb prefab, fire nothing and leave shotsFired
            // unchanged.
            if (!isAuthority || WisadelStaticValues.bombProjectile == null) return;

            WisadelStaticValues.FireBomb(this);
            shotsFired++;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            float normalizedTime = fixedAge / duration;

            // Thresholds are 0, 0.5 and 1 of the dash time. Because the checks run in order, a
            // tick that passes several thresholds drops several bombs. The last bomb falls on the
            // tick that also ends the dash.
            if (shotsFired == 0 && normalizedTime >= 0f) FireProjectile();
            if (shotsFired == 1 && normalizedTime >= 0.5f) FireProjectile();
            if (shotsFired == 2 && normalizedTime >= 1f) FireProjectile();

            float t = Mathf.Clamp01(fixedAge / duration);
            float raiseFactor = Mathf.Pow(t, arcRaiseExp);
            float forwardFactor = Mathf.Pow(t, arcForwardExp);

            Vector3 moveDir;

            if (backwards)
            {
                // Backward dashes ease by the reversed time. At t = 0, (1-t)^exp is 1 and the
                // speed is arcForwardFinal, moving toward arcForwardInitial as t reaches 1.
                float linearTime = Mathf.Pow(1f - t, arcForwardExp);

                float forwardSpeed = Mathf.Lerp(arcForwardInitial, arcForwardFinal, linearTime);
                // The flat direction and the lift share one speed here, with no separate raise
                // curve.
                moveDir = (forwardDirection + raiseDirection) * forwardSpeed;
            }
            else
            {
                // The exponent shapes the ease. With arcForwardExp 2, t 0.5 gives a factor of
                // 0.25, a quarter of the way from the initial to the final speed.
                float forwardSpeed = Mathf.Lerp(arcForwardInitial, arcForwardFinal, forwardFactor);
                float upwardSpeed = Mathf.Lerp(arcRaiseInitial, arcRaiseFinal, raiseFactor);

                moveDir = (forwardDirection * forwardSpeed) + (raiseDirection * upwardSpeed);
            }

            // Velocity is overwritten every tick, so it scales with movement speed and other
            // forces do not build up during the dash.
            if (characterMotor) characterMotor.velocity = moveSpeedStat * moveDir;

            // Camera FOV
            if (cameraTargetParams) cameraTargetParams.fovOverride = Mathf.Lerp(dodgeFOV, 60f, t);

            // End dash
            if (isAuthority && fixedAge >= duration)
            {
                // Keeps three quarters of the last velocity as momentum into the main state.
                if (characterMotor) characterMotor.velocity *= 0.75f;
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Clears the dash FOV override on exit.
            if (cameraTargetParams) cameraTargetParams.fovOverride = -1f;
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;

            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Write order must match the read order in OnDeserialize.
            writer.Write(forwardDirection);
            writer.Write(raiseDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            forwardDirection = reader.ReadVector3();
            raiseDirection = reader.ReadVector3();
        }
    }
}
