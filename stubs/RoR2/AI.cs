// Stand-in for the game Risk of Rain 2 (namespace RoR2.CharacterAI): a plain AI that picks the
// first skill driver whose conditions hold against the nearest enemy, then moves, aims and presses
// that driver's button on its body's input bank.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot;
        public Skills.SkillDef requiredSkill;
        public bool requireSkillReady, requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity, maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity, maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS, selectionRequiresOnGround, selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS, activationRequiresAimTargetLoS, activationRequiresAimConfirmation;
        public MovementType movementType;
        public float moveInputScale = 1f;
        public AimType aimType;
        public bool ignoreNodeGraph, shouldSprint, shouldFireEquipment;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection, noRepeat;
        public AISkillDriver nextHighPriorityOverride;
    }

    public class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime = 0.2f, aimVectorMaxSpeed = 180f;
        public AISkillDriver currentDriver { get; private set; }
        private CharacterMaster master;

        private void Awake() => master = GetComponent<CharacterMaster>();

        private void FixedUpdate()
        {
            var body = master ? master.body : null;
            if (!body || !body.healthComponent || !body.healthComponent.alive || !body.inputBank) return;
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            var enemy = Enumerable.Range(0, (int)TeamIndex.Count).Where(t => t != (int)team && t != (int)TeamIndex.Neutral)
                .SelectMany(t => TeamComponent.GetTeamMembers((TeamIndex)t))
                .Select(m => m.GetComponent<CharacterBody>()).Where(b => b && b.healthComponent && b.healthComponent.alive)
                .OrderBy(b => (b.corePosition - body.corePosition).sqrMagnitude).FirstOrDefault();
            var bank = body.inputBank;
            var driver = enemy ? GetComponents<AISkillDriver>().FirstOrDefault(d => Holds(d, body, enemy)) : null;
            if (driver != currentDriver)
            {
                currentDriver = driver;
                World.Print($"ai: {body.name} driver -> {(driver ? driver.customName : "none")}");
            }
            // A held button whose must-key-press skill is still ready was not taken (the body was
            // busy): it is let go for a step, so the next step presses it again.
            bool press(SkillSlot slot, InputBankTest.ButtonState button)
            {
                // TapContinuous presses exactly as Hold does here. In the game it lets go of the
                // button on every other update.
                if (!driver || driver.skillSlot != slot || driver.buttonPressType == AISkillDriver.ButtonPressType.Abstain) return false;
                var skill = body.skillLocator ? body.skillLocator.GetSkill(slot) : null;
                return !(button.down && skill && skill.skillDef && skill.skillDef.mustKeyPress && skill.IsReady());
            }
            bank.skill1.PushState(press(SkillSlot.Primary, bank.skill1));
            bank.skill2.PushState(press(SkillSlot.Secondary, bank.skill2));
            bank.skill3.PushState(press(SkillSlot.Utility, bank.skill3));
            bank.skill4.PushState(press(SkillSlot.Special, bank.skill4));
            bank.jump.PushState(false);
            if (!driver) { bank.moveVector = Vector3.zero; return; }
            // The move target is always the nearest enemy here, whatever moveTargetType says.
            var to = enemy.corePosition - body.corePosition;
            var flat = new Vector3(to.x, 0f, to.z);
            // Only ChaseMoveTarget moves the body, straight at the enemy. Unlike in the game,
            // strafing and fleeing drivers stand still.
            bank.moveVector = driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget && flat.sqrMagnitude > 1e-4f ? flat.normalized * driver.moveInputScale : Vector3.zero;
            if (driver.aimType != AISkillDriver.AimType.None) bank.aimDirection = to;
        }

        private static bool Holds(AISkillDriver d, CharacterBody body, CharacterBody enemy)
        {
            float distance = (enemy.corePosition - body.corePosition).magnitude;
            // Of the selection fields, only distance, the two health ranges, grounding, line of
            // sight and the required skill are checked. Fields such as maxTimesSelected,
            // requireEquipmentReady and noRepeat are ignored here.
            if (distance < d.minDistance || distance > d.maxDistance) return false;
            var hc = body.healthComponent;
            float userFraction = hc.health / hc.fullHealth, targetFraction = enemy.healthComponent.health / enemy.healthComponent.fullHealth;
            if (userFraction < d.minUserHealthFraction || userFraction > d.maxUserHealthFraction) return false;
            if (targetFraction < d.minTargetHealthFraction || targetFraction > d.maxTargetHealthFraction) return false;
            if (d.selectionRequiresOnGround && !(body.characterMotor && body.characterMotor.isGrounded)) return false;
            if (d.selectionRequiresTargetLoS && Physics.Linecast(body.corePosition, enemy.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return false;
            var skill = body.skillLocator ? body.skillLocator.GetSkill(d.skillSlot) : null;
            if (d.requiredSkill && (!skill || skill.skillDef != d.requiredSkill)) return false;
            if (d.requireSkillReady && (!skill || !skill.IsReady())) return false;
            return true;
        }
    }
}
