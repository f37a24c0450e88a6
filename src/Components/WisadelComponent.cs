/*
 * Holds per-survivor state: the registered turrets, the dawn mode flag and the wing particles.
 * EnableDawn and DisableDawn set the flag and switch every registered turret's skill driver and
 * the wings together. CoordinateAttack has every registered turret fire at one point.
 * OnDamageDealt, given the report of a hit, can take one mark stack from the victim and set off a
 * blast around it.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class WisadelComponent : NetworkBehaviour
    {
        public CharacterBody characterBody;
        /// <summary>
        /// Filled and emptied by each turret's own Start and OnDestroy.
        /// </summary>
        public List<RevenantComponent> revenantList = new List<RevenantComponent>();
        public bool dawnMode = false;
        public ParticleSystemActivator wings;

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            // The model's child locator must hold a child named Wings that carries a
            // ParticleSystemActivator.
            wings = characterBody.modelLocator.modelChildLocator.FindChild("Wings").GetComponent<ParticleSystemActivator>();
        }

        public void EnableDawn()
        {
            dawnMode = true;
            foreach (RevenantComponent item in revenantList)
            {
                item.Deactivate();
            }
            wings.Activate();
        }

        public void DisableDawn()
        {
            dawnMode = false;
            foreach (RevenantComponent item in revenantList)
            {
                item.Reactivate();
            }
            wings.Deactivate();
        }

        public void CoordinateAttack(Vector3 position)
        {
            foreach(RevenantComponent item in revenantList)
            {
                item.FireEmpoweredAt(position);
            }
        }

        public void OnDamageDealt(DamageReport damageReport, bool forceDetonate)
        {
            if (!damageReport.victimBody.HasBuff(WisadelStaticValues.markDebuff)) return;
            // A marked victim detonates on a chance roll that uses the master's luck, or when
            // forceDetonate is set. The roll is made even when the detonation is forced.
            if (!ShouldDetonate() && !forceDetonate) return;
            // Only one stack is removed, so a victim carrying several marks can detonate again on
            // later hits.
            damageReport.victimBody.RemoveBuff(WisadelStaticValues.markDebuff);
            Detonate(damageReport);
        }

        public bool ShouldDetonate()
        {
            return Util.CheckRoll(WisadelStaticValues.detonateChance, base.GetComponent<CharacterBody>().master); 
        }

        private void Detonate(DamageReport damageReport)
        {
            CharacterBody body = damageReport.victimBody;
            float radius;
            GameObject detEffect;
            // Dawn mode picks the dawn radius and effect, which ties the blast's size to the flag
            // set by EnableDawn.
            if (dawnMode)
            {
                radius = WisadelStaticValues.detonateDawnRadius;
                detEffect = WisadelStaticValues.markDetonateDawnEffect;
            }
            else
            {
                radius = WisadelStaticValues.detonateRadius;
                detEffect = WisadelStaticValues.markDetonateEffect;
            }

            var blastAttack = new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                position = body.corePosition, 
                radius = radius,
                baseDamage = damageReport.damageInfo.damage * WisadelStaticValues.detonateDamageMultiplier,
                bonusForce = Vector3.zero,
                procCoefficient = 1f,
                falloffModel = BlastAttack.FalloffModel.None, 
                damageType = DamageType.Generic, 
                teamIndex = this.characterBody.teamComponent.teamIndex,
                attackerFiltering = AttackerFiltering.Default
            };

            EffectManager.SpawnEffect(detEffect, new EffectData
            {
                origin = body.corePosition,
                rotation = body.coreTransform.rotation
            }, true);

            // The sound follows the same dawn choice as the radius and plays on the victim's
            // object.
            Util.PlaySound(dawnMode ? "Play_DetonateLarge" : "Play_Detonate", body.gameObject); 
            blastAttack.Fire();
        }
    }
}
