using EntityStates;
using RoR2;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    /// <summary>
    /// Holds the blueprint where the aim meets the ground. A press of primary, or of the secondary
    /// again, places the Revenant there and takes one secondary stock; entering takes none.
    /// </summary>
    public class ShadowOfRevenant : BaseSkillState
    {
        public static GameObject blueprintPrefab;
        public static GameObject turretMasterPrefab;

        private GameObject blueprint;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority) blueprint = Object.Instantiate(blueprintPrefab, GetPlacementPoint(), Quaternion.identity);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            blueprint.transform.position = GetPlacementPoint();
            if (inputBank.skill1.justPressed || inputBank.skill2.justPressed)
            {
                PlaceRevenant();
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Where the aim ray meets the ground; with the aim above the horizon, her own position.
        /// </summary>
        private Vector3 GetPlacementPoint()
        {
            if (Physics.Raycast(GetAimRay(), out RaycastHit hit, 1000f, LayerIndex.world.mask, QueryTriggerInteraction.UseGlobal)) return hit.point;
            return transform.position;
        }

        /// <summary>
        /// The Revenant is a minion of her master, starts with a copy of her inventory and holds
        /// one of the engineer-turret slots, so a placement past the limit undeploys the oldest.
        /// </summary>
        private void PlaceRevenant()
        {
            CharacterMaster revenantMaster = new MasterSummon
            {
                masterPrefab = turretMasterPrefab,
                position = blueprint.transform.position,
                summonerBodyObject = gameObject,
                ignoreTeamMemberLimit = true,
                inventoryToCopy = characterBody.inventory
            }.Perform();

            characterBody.master.AddDeployable(revenantMaster.GetBody().GetComponent<Deployable>(), DeployableSlot.EngiTurret);
            skillLocator.secondary.stock -= 1;
        }

        public override void OnExit()
        {
            if (blueprint) Destroy(blueprint);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
