/*
 * Makes skill families, the GenericSkills that hold them and skill defs from a SkillDefInfo, and
 * registers each with the content pack. A family made for one of the four standard slots is also
 * put on that slot of the body's SkillLocator.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PatrickMod.Modules
{
    /// <summary>
    /// A body's skills are set up in order: ClearGenericSkills removes the stock body's skills,
    /// CreateGenericSkillWithSkillFamily adds a GenericSkill holding an empty family for each slot,
    /// CreateSkillDef builds defs from a SkillDefInfo, and the Add…Skills methods append those defs
    /// to a slot's family. Families and skill defs go into the content pack as they are made.
    /// </summary>
    internal static class Skills
    {
        /// <summary>
        /// Every GenericSkill on the body is removed, so this must run before any slot is created,
        /// or it removes the new ones too.
        /// </summary>
        internal static void ClearGenericSkills(GameObject bodyPrefab)
        {
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill);
        }

        /// <summary>
        /// The slot's name becomes the family name. For the four standard slots the body needs a
        /// SkillLocator; any other slot gets its GenericSkill and family but no place on the
        /// locator.
        /// </summary>
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            GenericSkill skill = CreateGenericSkillWithSkillFamily(targetPrefab, skillSlot.ToString(), hidden);
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        /// <summary>
        /// The family name joins the prefab name and the family name, so a prefab named XBody and
        /// the family Primary give XBodyPrimaryFamily.
        /// </summary>
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName, bool hidden = false)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = targetPrefab.name + familyName + "Family";
            // An empty array rather than null lets AddSkillsToFamily concatenate onto it.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;

            Content.AddSkillFamily(family);
            return skill;
        }

        internal static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // New variants go after the existing ones, so the order of calls sets the order of
            // variants; each variant's viewable node is named by the def's name token.
            skillFamily.variants = skillFamily.variants.Concat(skillDefs.Select(skillDef => new SkillFamily.Variant
            {
                skillDef = skillDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null),
            })).ToArray();
        }

        /// <summary>
        /// Each slot helper reads the family from the SkillLocator, so the slot's GenericSkill must
        /// already exist or the call fails on a null slot.
        /// </summary>
        internal static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        internal static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        internal static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        internal static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) =>
            AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        /// <summary>
        /// Makes a plain SkillDef; the generic form takes any SkillDef subclass.
        /// </summary>
        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            skillDef.icon = skillDefInfo.skillIcon;

            // The activation state runs on the body's state machine whose custom name matches
            // activationStateMachineName.
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // Every def made here is registered, including any that is never added to a family.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// Everything a skill def is made from. The defaults are a plain skill: one stock, used and
    /// recharged one at a time, interruptible by anything.
    /// </summary>
    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// An empty array by default, so a skill without keywords hands the def no null.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;
        /// <summary>
        /// With one stock, one required and one consumed, each use spends the only charge and waits
        /// baseRechargeInterval for it to come back.
        /// </summary>
        public int baseMaxStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;

        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public SkillDefInfo() { }

        /// <summary>
        /// A primary attack: no cooldown and no stock to run out of, so it repeats while held.
        /// An agile skill is used while sprinting and does not end the sprint.
        /// </summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;

            // Requiring and spending no stock means the skill never runs out, whatever
            // baseRechargeInterval holds.
            requiredStock = 0;
            stockToConsume = 0;
            // agile true lets the skill run without ending the sprint; agile false ends it, as the
            // field's default does.
            cancelSprintingOnActivation = !agile;
        }
    }
}
