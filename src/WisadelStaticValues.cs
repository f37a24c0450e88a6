/*
 * Central tuning for the survivor's skills. Damage coefficients, radii and mark timings are
 * constants, and the asset, effect and skill-override slots are left unset in this file. FireBomb
 * launches the bomb projectile along a skill state's aim ray. AddMarkTo applies the mark debuff on
 * the server and attaches its visual once per marked victim. WisadelTokens reads several of these
 * constants to build skill descriptions.
 */
using RoR2;
using RoR2.Skills;
using RoR2.Navigation;
using RoR2.Projectile;
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;
using WisadelMod.Modules;
using WisadelMod.Modules.BaseStates;
using R2API;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelStaticValues
    {
        public const float primaryDamageCoeficient = 1.5f; // 150%
        public const float primaryExplosionRadius = 2.5f;

        public static GameObject primaryProjectile;
        public static GameObject primaryHitEffect;

        public const float bombDamageCoefficient = 5.5f;
        public const float bombExplosionRadius = 5.5f;
        public static GameObject bombProjectile;
        public static GameObject bombExplosionEffect;
        public static GameObject smokeTrailEffect;

        public const float revShotCoefficient = 2f;
        public const float revRailgunCoefficient = 4f;

        public static GameObject revMuzzleEffect;
        public static GameObject revHitEffect;
        public static GameObject revBeamEffect;
        public static GameObject revBlitzBeamEffect;
        public static GameObject revDeathEffect;

        public const float specialDamageCoefficient = 15f;
        public const float specialExplosionRadius = 20f;
        public static SkillDef primaryOverride;
        public static SkillDef secondaryOverride;
        public static SkillDef utilityOverride;

        public static GameObject specialProjectile; 
        public static GameObject specialHitEffect;

        // shadow's mark parameters
        public const float markDamageMultiplier = 1.5f;
        public const float markDuration = 20f;
        public const float detonateDamageMultiplier = 3f;
        /// <summary>
        /// Read as a percentage: the passive description shows it as 15%.
        /// </summary>
        public const float detonateChance = 15f;
        public const float detonateRadius = 6f;
        public const float detonateDawnRadius = 15f;

        // shadow's mark debuff
        public static BuffDef markDebuff;

        // shadow's mark visual object
        public static GameObject markVisual;
        public static GameObject markDetonateEffect;
        public static GameObject markDetonateDawnEffect;

        public static float arcRaiseInitial = 5f, arcRaiseFinal = 0f, arcForwardInitial = 0f, arcForwardFinal = 5f, arcRaiseExp = 1f, arcForwardExp = 1f;

        public static void FireBomb(BaseSkillState state)
        {
            // Only the authority fires, and only when the bomb prefab is set. Otherwise nothing
            // spawns and no throw sound plays.
            if (state.isAuthority && bombProjectile)
            {
                Ray aimRay = state.GetAimRay();
                // Damage is damageStat times 5.5, so a body with 12 damage throws a 66-damage
                // bomb. Force is 1, and the crit roll uses critStat and the body's master.
                ProjectileManager.instance.FireProjectile(bombProjectile, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), state.gameObject, state.damageStat * bombDamageCoefficient, 1f, Util.CheckRoll(state.critStat, state.characterBody.master));

                Util.PlaySound("Play_Throw", state.characterBody.gameObject);
            }
        }

        /// <summary>
        /// Applies Shadow's Mark on victim.
        /// </summary>
        public static void AddMarkTo(CharacterBody victim, CharacterBody attacker)
        {
            // The mark is a buff, so it is applied only on the server, and clients return without
            // effect.
            if (NetworkServer.active == false) return;

            if (victim == null) return;
            // Victims on the attacker's team are skipped. A null attacker makes the right side
            // null, which never equals a real team index, so the mark still applies.
            if (victim.teamComponent.teamIndex == attacker?.teamComponent.teamIndex) return;

            bool hadMark = victim.HasBuff(markDebuff);//this checks if theres one previously

            // Added on every qualifying call, so a repeat hit still applies a mark lasting
            // markDuration (20).
            victim.AddTimedBuff(markDebuff, markDuration);

            if (hadMark == false) //because otherwise theres 2 sets of the instance
            {
                var target = victim.gameObject.transform;
                GameObject sm = Object.Instantiate(markVisual, target.position, target.rotation);
                // Parenting the visual to the victim makes it follow the body as it moves.
                sm.transform.SetParent(target);
                var temporaryVisualEffect = sm.GetComponent<TemporaryVisualEffect>();
                // The effect receives the victim's health component, core transform and radius,
                // and starts in its Enter state.
                temporaryVisualEffect.healthComponent = victim.GetComponent<HealthComponent>();
                temporaryVisualEffect.parentTransform = victim.coreTransform;
                temporaryVisualEffect.visualState = TemporaryVisualEffect.VisualState.Enter;
                temporaryVisualEffect.radius = victim.radius;
            }
        }
    }
}
