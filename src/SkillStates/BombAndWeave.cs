/*
 * Performs the same kind of arcing dash as BlitzAndWeave, but drops a single bomb through
 * WisadelStaticValues.FireBomb as it begins and turns the model toward its direction of travel.
 * OnEnter reads aim and movement input to fix a flat dash direction and a lift direction tilted by
 * strafing. It then fires the bomb, plays the dash animation and sound, grants brief invincibility
 * on the server and attaches a smoke trail. FixedUpdate recomputes the motor velocity each tick
 * from eased speeds, folding vertical motion into horizontal motion on backward dashes.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using System;
using WisadelMod.Modules;
using RoR2.Projectile;
using RoR2.Orbs;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class BombAndWeave : BaseSkillState
    {
        private Vector3 forwardDirection;
        private Vector3 raiseDirection;

        public static float duration = 0.5f;

        public static float arcRaiseInitial = WisadelStaticValues.arcRaiseInitial;
        public static float arcRaiseFinal = WisadelStaticValues.arcRaiseFinal;
        public static float arcForwardInitial = WisadelStaticValues.arcForwardInitial;
        public static float arcForwardFinal = WisadelStaticValues.arcForwardFinal;
        public static float arcRaiseExp = WisadelStaticValues.arcRaiseExp;
        public static float arcForwardExp = WisadelStaticValues.arcForwardExp;
        public static float dodgeFOV = EntityStates.Commando.DodgeState.dodgeFOV;

        /// <summary>
        /// True when movement input points away from the aim; in that case FixedUpdate flattens the
        /// whole velocity.
        /// </summary>
        private bool backwards = false;

        public override void OnEnter()
        {
            base.OnEnter();

            // Calculate directions
            Vector3 aimDirection = inputBank ? inputBank.aimDirection : transform.forward;
            aimDirection.y = 0f;
            aimDirection.Normalize();

            Vector3 rightDirection = Vector3.Cross(Vector3.up, aimDirection).normalized;

            Vector3 moveVector = Vector3.zero;
            if (isAuthority && inputBank != null) moveVector = inputBank.moveVector;

            float forwardDot = Vector3.Dot(moveVector, aimDirection);
            float rightDot = Vector3.Dot(moveVector, rightDirection);

            // Near-zero input (squared length under 0.01) is treated as a forward dash.
            if (moveVector.sqrMagnitude < 0.01f) forwardDot = 1f;

            backwards = forwardDot < 0f;
            forwardDirection = backwards ? -aimDirection : aimDirection;

            raiseDirection = Vector3.up;
            if (Mathf.Abs(rightDot) > 0.01f)
            {
                // rightDot 1 rolls the lift 90 degrees toward the right-hand direction; rightDot
                // -0.5 tilts it 45 degrees left.
                float rollAngle = -rightDot * 90f;
                raiseDirection = Quaternion.AngleAxis(rollAngle, aimDirection) * Vector3.up;
            }

            if (backwards)
            {
                // Drops the vertical part of the lift, leaving only its sideways part.
                raiseDirection.y = 0f; // no underground
            }

            // Unlike BlitzAndWeave, there is no authority check here; any instance that runs
            // OnEnter calls FireBomb.
            WisadelStaticValues.FireBomb(this);

            // Animation based on direction
            string animName = "DashLeft";
            // DashRight for right-and-forward or left-and-backward input; all other cases,
            // including no strafe, use DashLeft.
            if ((rightDot > 0 && forwardDot >= 0f) || (rightDot < 0 && forwardDot < 0)) animName = "DashRight";

            PlayAnimation("Dash", animName);
            Util.PlaySound("Play_Dash", gameObject);

            if (NetworkServer.active)
            {
                // Half the dash, 0.25 seconds at the default duration, added only on the server.
                characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.5f * duration);
            }

            EffectData smokeEffectData = new EffectData
            {
                origin = characterBody.mainHurtBox.transform.position,
                rotation = characterBody.mainHurtBox.transform.rotation
            };
            GameObject smokeTrailEffect = EffectManager.GetAndActivatePooledEffect(WisadelStaticValues.smokeTrailEffect, smokeEffectData.origin, smokeEffectData.rotation).gameObject;
            smokeTrailEffect.transform.SetParent(characterBody.mainHurtBox.transform, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            float t = Mathf.Clamp01(fixedAge / duration);
            float raiseFactor = Mathf.Pow(t, arcRaiseExp);
            float forwardFactor = Mathf.Pow(t, arcForwardExp);

            // The exponents shape each ease. For example, with an exponent of 2, t 0.5 gives a
            // factor of 0.25, a quarter of the way from the initial to the final speed.
            float forwardSpeed = Mathf.Lerp(arcForwardInitial, arcForwardFinal, forwardFactor);
            float upwardSpeed = Mathf.Lerp(arcRaiseInitial, arcRaiseFinal, raiseFactor);

            Vector3 moveDir = (forwardDirection * forwardSpeed) + (raiseDirection * upwardSpeed);

            if (backwards)
            {
                Vector3 horizontal = moveDir;
                horizontal.y = 0f;

                // Vertical speed is re-added along the flat direction: a moveDir of (0, 2, -4)
                // becomes (0, 0, -6). A zero flat part stays zero, since normalizing it gives
                // zero.
                horizontal += horizontal.normalized * moveDir.y;

                moveDir = horizontal;
            }

            // Overwritten each tick and scaled by movement speed.
            if (characterMotor) characterMotor.velocity = moveSpeedStat * moveDir;

            // Rotate model
            Transform modelTransform = modelLocator.modelBaseTransform;
            // Skipped for near-zero velocity, which has no usable facing. On backward dashes the
            // model turns to face away from the aim.
            if (moveDir.sqrMagnitude > 0.001f) modelTransform.forward = moveDir.normalized;

            // Camera FOV
            if (cameraTargetParams) cameraTargetParams.fovOverride = Mathf.Lerp(dodgeFOV, 60f, t);

            // End dash
            if (isAuthority && fixedAge >= duration)
            {
                // Carries three quarters of the final velocity into the main state.
                if (characterMotor) characterMotor.velocity *= 0.75f;
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Clears the dash FOV override.
            if (cameraTargetParams) cameraTargetParams.fovOverride = -1f;
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;

            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Must stay in the same order as the reads in OnDeserialize.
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
