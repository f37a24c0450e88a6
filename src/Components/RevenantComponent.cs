/*
 * Sets up a deployable turret minion when it spawns and lets its owner switch the turret's AI off
 * and on or make it fire a beam shot at a point. Start finds the owner's WisadelComponent through
 * the turret master's minion ownership and adds this turret to that component's revenantList, and
 * OnDestroy removes it again. The owner calls Deactivate and Reactivate when its dawn mode changes
 * and calls FireEmpoweredAt from CoordinateAttack. Each shot shows a muzzle effect and a moving
 * beam on every caller, but only the authority fires the BulletAttack, which marks every hurt body
 * it hits.
 */
using System.Collections;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using RoR2.CharacterAI;
using UnityEngine.Networking;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class RevenantComponent : MonoBehaviour
    {
        private WisadelComponent wisadelComponent;
        private CharacterBody body;
        private EntityStateMachine stateMachine;
        private BaseAI ai;
        private AISkillDriver sd;
        private Transform muzzleTransform;
        private GameObject beam;

        /// <summary>
        /// Runs as a coroutine so that the dawn check at the end can wait one frame after setup.
        /// </summary>
        private IEnumerator Start()
        {
            body = GetComponent<CharacterBody>();
            // Undeploying, for example when the owner goes over the limit or leaves, kills the
            // turret through its own health, so the normal death path and RevDeath play. A
            // listener added at run time stays on the object it was added to, so each turret
            // adds its own.
            GetComponent<Deployable>().onUndeploy.AddListener(() => body.healthComponent.Suicide());
            var turretMaster = body.master;
            // The owner is reached through the turret master, its minionOwnership, the owner's
            // master and then that master's body. A null anywhere along that chain leaves
            // survivorBody null and skips registration.
            var survivorMaster = turretMaster?.minionOwnership?.ownerMaster;
            var survivorBody = survivorMaster?.GetBody();

            // Clears the turret's inventory before the attack speed bonus below is given.
            body.inventory.CleanInventory();

            stateMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");

            ai = turretMaster.GetComponent<BaseAI>();
            // Only the first AISkillDriver on the master is kept, and Deactivate and Reactivate
            // toggle that one driver.
            sd = turretMaster.GetComponents<AISkillDriver>()[0];

            if (survivorBody != null)
            {
                wisadelComponent = survivorBody.GetComponent<WisadelComponent>();
                if (wisadelComponent != null)
                {
                    wisadelComponent.revenantList.Add(this);
                    // Each stack of the owner's SecondarySkillMagazine gives the turret ten
                    // BoostAttackSpeed, so 3 stacks give 30.
                    int magStacks = wisadelComponent.characterBody.inventory.GetItemCountEffective(RoR2Content.Items.SecondarySkillMagazine);
                    body.inventory.GiveItemPermanent(RoR2Content.Items.BoostAttackSpeed, 10 * magStacks);
                }
            }

            ModelLocator modelLocator = body.GetComponent<ModelLocator>();
            ChildLocator childLocator = modelLocator.modelTransform.GetComponentInChildren<ChildLocator>();

            // The model child named Peak is the origin that FireEmpoweredAt shoots from.
            muzzleTransform = childLocator.FindChild("Peak");

            // The owner's dawn state is applied one frame later. A turret spawned while dawn mode
            // is on starts with its driver off, and one without an owner component starts with it
            // on.
            yield return null;
            if (wisadelComponent != null && wisadelComponent.dawnMode) Deactivate();
            else Reactivate();
        }

        private void OnDestroy()
        {
            if (wisadelComponent != null) wisadelComponent.revenantList.Remove(this);
        }

        public void Deactivate()
        {
            // With no BaseAI on the master, this method and Reactivate do nothing.
            if (ai != null)
            {
                sd.enabled = false;
            }
        }

        public void Reactivate()
        {
            if (ai != null)
            {
                sd.enabled = true;
            }
        }

        public void FireEmpoweredAt(Vector3 target)
        {
            // If the ray hits no world geometry, the end point is 1e6 units away along the aim.
            float maxDistance = 1e6f;

            Vector3 origin = muzzleTransform.position;
            Vector3 direction = (target - origin).normalized;
            Quaternion rotation = Util.QuaternionSafeLookRotation(direction);

            Ray ray = new Ray(origin, direction);

            Vector3 endPoint = ray.GetPoint(maxDistance);
            // Only the world layer is tested, so bodies never shorten the beam. The bullet's range
            // below is cut to this point.
            if (Physics.Raycast(ray, out var raycastHit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal))
            {
                endPoint = raycastHit.point;
            }

            EffectManager.SpawnEffect(WisadelStaticValues.revMuzzleEffect, new EffectData
            {
                origin = origin,
                rotation = rotation
            }, true);

            // The beam comes from the effect pool at the muzzle, and its prefab must carry a
            // LerpToPos, which slides it to the end point.
            beam = EffectManager.GetAndActivatePooledEffect(WisadelStaticValues.revBlitzBeamEffect, origin, rotation).gameObject;

            beam.GetComponent<LerpToPos>().StartMovingTo(endPoint);

            // The effects above run for every caller. The damage below runs only where both the
            // primary skill's state and the Body state machine's state have authority.
            if (!body.skillLocator.primary.stateMachine.state.isAuthority) return;

            // damageStat and RollCrit come from the Body machine's current state, so the shot is
            // skipped unless that state is a BaseState.
            BaseState baseState = stateMachine.state as BaseState;
            if (baseState == null || !baseState.isAuthority) return;
            
            var attack = new BulletAttack
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = origin,
                aimVector = direction,
                bulletCount = 1u,
                damage = WisadelStaticValues.revRailgunCoefficient * baseState.damageStat,
                procCoefficient = 1f,
                minSpread = 0f,
                maxSpread = 0f,
                force = 0f,
                radius = 2f,
                maxDistance = Vector3.Distance(origin, endPoint),
                hitEffectPrefab = WisadelStaticValues.revHitEffect,
                isCrit = baseState.RollCrit(),
                muzzleName = "Peak",
                stopperMask = 0
            };

            attack.hitCallback = OnHit;

            attack.Fire();
        }

        private bool OnHit(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo)
        {
            // The default hit handling runs first and its result is returned unchanged, so the hit
            // only gains a mark whose source is this turret's body.
            bool result = BulletAttack.defaultHitCallback(bulletAttack, ref hitInfo);
            if(hitInfo.hitHurtBox != null)
            {
                HealthComponent hp = hitInfo.hitHurtBox.healthComponent;
                if (hp != null) WisadelStaticValues.AddMarkTo(hp.body, body);
            }
            return result;
        }
    }    
}
