/*
 * Builds a computer-controlled master for the body and gives it five skill drivers: Belly Bump
 * within 5 m, Pick Up within 4.5 m, Cartwheel from 6 to 20 m with sight of the target, Belly Flop
 * within 9 m, and a plain chase at any range. All of them chase the current enemy, aim at it, and
 * hold the button while active.
 */
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickAI
    {
        /// <summary>
        /// BaseAI checks its AISkillDriver components in the order they were added and uses the
        /// first one whose conditions hold, so the order of the AddComponent calls below sets
        /// priority.
        /// </summary>
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject masterPrefab = PatrickMod.Modules.Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            BaseAI ai = masterPrefab.GetComponent<BaseAI>();
            // Short damping and a 360 speed cap let the aim swing round quickly.
            ai.aimVectorDampTime = 0.1f;
            ai.aimVectorMaxSpeed = 360f;

            // Pick Up is added first: the Belly Bump driver holds at any distance up to 5 m, ready or
            // not, so a later Pick Up driver would never be chosen.
            AISkillDriver driverSecondary = masterPrefab.AddComponent<AISkillDriver>();
            AISkillDriver driverPrimary = masterPrefab.AddComponent<AISkillDriver>();
            driverPrimary.customName = "Use Primary Belly Bump";
            driverPrimary.skillSlot = SkillSlot.Primary;
            driverPrimary.requiredSkill = null;
            // With no readiness check, this driver stays selectable while the skill is on
            // cooldown.
            driverPrimary.requireSkillReady = false;
            driverPrimary.requireEquipmentReady = false;
            // Infinite bounds on both health fractions mean health never rules this driver out.
            driverPrimary.minUserHealthFraction = Mathf.NegativeInfinity;
            driverPrimary.maxUserHealthFraction = Mathf.Infinity;
            driverPrimary.minTargetHealthFraction = Mathf.NegativeInfinity;
            driverPrimary.maxTargetHealthFraction = Mathf.Infinity;
            driverPrimary.minDistance = 0f;
            driverPrimary.maxDistance = 5f;
            // Neither sight of the target nor ground contact is needed to select it.
            driverPrimary.selectionRequiresTargetLoS = false;
            driverPrimary.selectionRequiresOnGround = false;
            driverPrimary.selectionRequiresAimTarget = false;
            // -1 sets no limit on how often it is chosen.
            driverPrimary.maxTimesSelected = -1;
            driverPrimary.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driverPrimary.activationRequiresTargetLoS = false;
            driverPrimary.activationRequiresAimTargetLoS = false;
            driverPrimary.activationRequiresAimConfirmation = false;
            driverPrimary.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driverPrimary.moveInputScale = 1f;
            driverPrimary.aimType = AISkillDriver.AimType.AtMoveTarget;
            // Movement follows the node graph rather than a straight line.
            driverPrimary.ignoreNodeGraph = false;
            driverPrimary.shouldSprint = false;
            driverPrimary.shouldFireEquipment = false;
            // Hold keeps the skill button pressed for as long as the driver is active.
            driverPrimary.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            driverPrimary.driverUpdateTimerOverride = -1f;
            driverPrimary.resetCurrentEnemyOnNextDriverSelection = false;
            driverPrimary.noRepeat = false;
            // A null override means no particular driver is forced to run after this one.
            driverPrimary.nextHighPriorityOverride = null;

            driverSecondary.customName = "Use Secondary Pick Up";
            driverSecondary.skillSlot = SkillSlot.Secondary;
            // Fields not set here keep the AISkillDriver defaults, unlike the fully filled-in
            // primary.
            driverSecondary.requireSkillReady = true;
            driverSecondary.minDistance = 0f;
            driverSecondary.maxDistance = 4.5f;
            driverSecondary.selectionRequiresTargetLoS = false;
            driverSecondary.selectionRequiresOnGround = false;
            driverSecondary.selectionRequiresAimTarget = false;
            driverSecondary.maxTimesSelected = -1;
            driverSecondary.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driverSecondary.activationRequiresTargetLoS = false;
            driverSecondary.activationRequiresAimTargetLoS = false;
            // The skill fires only after the aim has settled on the target.
            driverSecondary.activationRequiresAimConfirmation = true;
            driverSecondary.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driverSecondary.moveInputScale = 1f;
            driverSecondary.aimType = AISkillDriver.AimType.AtMoveTarget;
            driverSecondary.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver driverUtility = masterPrefab.AddComponent<AISkillDriver>();
            driverUtility.customName = "Use Utility Cartwheel";
            driverUtility.skillSlot = SkillSlot.Utility;
            driverUtility.requireSkillReady = true;
            // It is selected only between 6 and 20 m with line of sight, so the cartwheel closes a
            // gap rather than firing point-blank.
            driverUtility.minDistance = 6f;
            driverUtility.maxDistance = 20f;
            driverUtility.selectionRequiresTargetLoS = true;
            driverUtility.selectionRequiresOnGround = false;
            driverUtility.selectionRequiresAimTarget = false;
            driverUtility.maxTimesSelected = -1;
            driverUtility.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driverUtility.activationRequiresTargetLoS = false;
            driverUtility.activationRequiresAimTargetLoS = false;
            driverUtility.activationRequiresAimConfirmation = false;
            driverUtility.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driverUtility.moveInputScale = 1f;
            driverUtility.aimType = AISkillDriver.AimType.AtMoveTarget;
            driverUtility.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver driverSpecial = masterPrefab.AddComponent<AISkillDriver>();
            driverSpecial.customName = "Use Special Belly Flop";
            driverSpecial.skillSlot = SkillSlot.Special;
            // It reaches out to 9 m, farther than the primary's 5 m.
            driverSpecial.requireSkillReady = true;
            driverSpecial.minDistance = 0f;
            driverSpecial.maxDistance = 9f;
            driverSpecial.selectionRequiresTargetLoS = false;
            driverSpecial.selectionRequiresOnGround = false;
            driverSpecial.selectionRequiresAimTarget = false;
            driverSpecial.maxTimesSelected = -1;
            driverSpecial.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driverSpecial.activationRequiresTargetLoS = false;
            driverSpecial.activationRequiresAimTargetLoS = false;
            driverSpecial.activationRequiresAimConfirmation = false;
            driverSpecial.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driverSpecial.moveInputScale = 1f;
            driverSpecial.aimType = AISkillDriver.AimType.AtMoveTarget;
            driverSpecial.buttonPressType = AISkillDriver.ButtonPressType.Hold;

            AISkillDriver driverChase = masterPrefab.AddComponent<AISkillDriver>();
            driverChase.customName = "Chase";
            // With no skill slot this driver only moves, and with infinite range it takes over
            // whenever no earlier driver's conditions hold.
            driverChase.skillSlot = SkillSlot.None;
            driverChase.requireSkillReady = false;
            driverChase.minDistance = 0f;
            driverChase.maxDistance = Mathf.Infinity;
            driverChase.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driverChase.activationRequiresTargetLoS = false;
            driverChase.activationRequiresAimTargetLoS = false;
            driverChase.activationRequiresAimConfirmation = false;
            driverChase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driverChase.moveInputScale = 1f;
            driverChase.aimType = AISkillDriver.AimType.AtMoveTarget;
            driverChase.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
