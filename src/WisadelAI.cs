/*
 * Builds the AI master for the survivor's body. It creates a blank master prefab, tunes its BaseAI
 * aiming and adds six AISkillDrivers. BaseAI checks drivers in the order they were added and uses
 * the first whose conditions hold, so the AddComponent order is the priority list: Bomb and Weave,
 * Double Tap, Place Turret, Enter Dawn, then the skill-less Chase and Flee. Reordering those calls
 * changes behaviour even if no field changes. For example, an enemy 5 units away fails both 8-unit
 * minimums, so a ready turret or Dawn is used, and otherwise Flee runs.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject masterPrefab = WisadelMod.Modules.Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI baseAI = masterPrefab.GetComponent<BaseAI>();
            // A short damp time with a high speed cap lets the aim vector catch up with a moving
            // target quickly.
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360;

            // Ahead of Double Tap, which shares its range and is always ready, so a ready bomb
            // is used first.
            AISkillDriver bomb = masterPrefab.AddComponent<AISkillDriver>();
            bomb.customName = "Bomb and Weave";
            bomb.skillSlot = SkillSlot.Utility;
            bomb.requireSkillReady = true;
            // Between 19 and 20 units only this driver covers the target, since Double Tap stops
            // at 19. Inside 8 units both drivers are skipped.
            bomb.minDistance = 8f;
            bomb.maxDistance = 20f;
            bomb.selectionRequiresTargetLoS = true;
            bomb.selectionRequiresOnGround = false;
            bomb.selectionRequiresAimTarget = false;
            // -1 removes the cap on how many times this driver may be picked.
            bomb.maxTimesSelected = -1;
            bomb.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            bomb.activationRequiresTargetLoS = false;
            bomb.activationRequiresAimTargetLoS = false;
            bomb.activationRequiresAimConfirmation = false;
            bomb.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            bomb.moveInputScale = 1f;
            bomb.aimType = AISkillDriver.AimType.AtMoveTarget;
            bomb.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            // 0 lets the AI pick a driver again on its next update, so it can leave this driver
            // right after the throw instead of waiting out a longer timer.
            bomb.driverUpdateTimerOverride = 0f;

            AISkillDriver primary = masterPrefab.AddComponent<AISkillDriver>();
            primary.customName = "Double Tap";
            primary.skillSlot = SkillSlot.Primary;
            primary.requiredSkill = null;
            primary.requireSkillReady = false;
            primary.requireEquipmentReady = false;
            // Infinite bounds on both health-fraction pairs mean neither the user's health nor the
            // target's ever blocks this driver.
            primary.minUserHealthFraction = float.NegativeInfinity;
            primary.maxUserHealthFraction = float.PositiveInfinity;
            primary.minTargetHealthFraction = float.NegativeInfinity;
            primary.maxTargetHealthFraction = float.PositiveInfinity;
            primary.minDistance = 8f;
            primary.maxDistance = 19f;
            primary.selectionRequiresTargetLoS = true;
            primary.selectionRequiresOnGround = false;
            primary.selectionRequiresAimTarget = false;
            primary.maxTimesSelected = -1;
            primary.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primary.activationRequiresTargetLoS = false;
            primary.activationRequiresAimTargetLoS = false;
            primary.activationRequiresAimConfirmation = false;
            primary.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            primary.moveInputScale = 1f;
            primary.aimType = AISkillDriver.AimType.AtMoveTarget;
            primary.ignoreNodeGraph = false;
            primary.shouldSprint = false;
            primary.shouldFireEquipment = false;
            primary.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            // The AI stays on this driver for half a second before re-evaluating, so strafing fire
            // does not switch drivers every tick.
            primary.driverUpdateTimerOverride = 0.5f;
            primary.resetCurrentEnemyOnNextDriverSelection = false;
            primary.noRepeat = false;
            primary.nextHighPriorityOverride = null;

            AISkillDriver placeMonolith = masterPrefab.AddComponent<AISkillDriver>();
            placeMonolith.customName = "Place Turret";
            placeMonolith.skillSlot = SkillSlot.Secondary;
            // Needs a ready charge; otherwise selection falls through to the later drivers.
            placeMonolith.requireSkillReady = true;
            placeMonolith.minDistance = 0f;
            // Reaches up to 30 units and needs no line of sight, so a ready charge is used even
            // against enemies behind cover, with the AI chasing while it places.
            placeMonolith.maxDistance = 30f;
            placeMonolith.selectionRequiresTargetLoS = false;
            placeMonolith.selectionRequiresOnGround = false;
            placeMonolith.selectionRequiresAimTarget = false;
            placeMonolith.maxTimesSelected = -1;
            placeMonolith.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            placeMonolith.activationRequiresTargetLoS = false;
            placeMonolith.activationRequiresAimTargetLoS = false;
            placeMonolith.activationRequiresAimConfirmation = false;
            placeMonolith.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            placeMonolith.moveInputScale = 1f;
            placeMonolith.aimType = AISkillDriver.AimType.AtMoveTarget;
            // TapContinuous presses and releases the button repeatedly instead of holding it.
            placeMonolith.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            // noRepeat stops this driver from being chosen twice in a row, so after one placement
            // the next pick goes to another driver.
            placeMonolith.noRepeat = true;

            AISkillDriver enterDawn = masterPrefab.AddComponent<AISkillDriver>();
            enterDawn.customName = "Enter Dawn";
            enterDawn.skillSlot = SkillSlot.Special;
            // Needs the skill ready and a target within 30 units without line of sight, like the
            // turret. It sits after the turret, so a ready turret charge wins when both qualify.
            enterDawn.requireSkillReady = true;
            enterDawn.minDistance = 0f;
            enterDawn.maxDistance = 30f;
            enterDawn.selectionRequiresTargetLoS = false;
            enterDawn.selectionRequiresOnGround = false;
            enterDawn.selectionRequiresAimTarget = false;
            enterDawn.maxTimesSelected = -1;
            enterDawn.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            enterDawn.activationRequiresTargetLoS = false;
            enterDawn.activationRequiresAimTargetLoS = false;
            enterDawn.activationRequiresAimConfirmation = false;
            enterDawn.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            enterDawn.moveInputScale = 1f;
            enterDawn.aimType = AISkillDriver.AimType.AtMoveTarget;
            enterDawn.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            // Uses no skill. Beyond 15 units, it catches any target the skill drivers above
            // rejected and moves toward it; closer in, Flee below takes over.
            AISkillDriver chaseSecondaryTarget = masterPrefab.AddComponent<AISkillDriver>();
            chaseSecondaryTarget.customName = "Chase";
            chaseSecondaryTarget.skillSlot = SkillSlot.None;
            chaseSecondaryTarget.requireSkillReady = false;
            // 15 is also Flee's maximum, so one of the two movement drivers covers every distance.
            // At exactly 15 both match, and Chase wins because it was added first.
            chaseSecondaryTarget.minDistance = 15f;
            chaseSecondaryTarget.maxDistance = float.PositiveInfinity;
            chaseSecondaryTarget.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseSecondaryTarget.activationRequiresTargetLoS = false;
            chaseSecondaryTarget.activationRequiresAimTargetLoS = false;
            chaseSecondaryTarget.activationRequiresAimConfirmation = false;
            chaseSecondaryTarget.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseSecondaryTarget.moveInputScale = 1f;
            chaseSecondaryTarget.aimType = AISkillDriver.AimType.AtMoveTarget;
            chaseSecondaryTarget.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver fleeIfTooClose = masterPrefab.AddComponent<AISkillDriver>();
            fleeIfTooClose.customName = "Flee";
            fleeIfTooClose.skillSlot = SkillSlot.None;
            fleeIfTooClose.requireSkillReady = false;
            fleeIfTooClose.minDistance = 0f;
            fleeIfTooClose.maxDistance = 15f;
            fleeIfTooClose.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            fleeIfTooClose.activationRequiresTargetLoS = false;
            fleeIfTooClose.activationRequiresAimTargetLoS = false;
            fleeIfTooClose.activationRequiresAimConfirmation = false;
            // Moves away from the current enemy. With no skill slot, this driver only repositions.
            fleeIfTooClose.movementType = AISkillDriver.MovementType.FleeMoveTarget;
            fleeIfTooClose.moveInputScale = 1f;
            // Keeps fleeing for at least half a second before the drivers are checked again.
            fleeIfTooClose.driverUpdateTimerOverride = 0.5f;
            // Aims along the movement direction, so the body faces where it runs rather than at
            // the enemy.
            fleeIfTooClose.aimType = AISkillDriver.AimType.MoveDirection;
            fleeIfTooClose.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
