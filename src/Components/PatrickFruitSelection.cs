/*
 * Tracks which fruit skill variant is selected and refreshes the secondary skill when the
 * selection changes. Its static helpers let other code check for the freezy variant and pick the
 * matching fruit visual.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components {
    public class PatrickFruitSelection : MonoBehaviour {
        public GenericSkill fruitSkill;
        public static SkillDef freezySkillDef;
        SkillDef previousChoice;

        void LateUpdate() {
            // Compares against the last seen SkillDef so the secondary is recalculated only once
            // per change.
            if (!fruitSkill || fruitSkill.skillDef == previousChoice) {
                return;
            }
            previousChoice = fruitSkill.skillDef;
            var locator = GetComponent<SkillLocator>();
            if (locator && locator.secondary) {
                locator.secondary.RecalculateValues();
            }
        }

        public static bool IsFreezy(CharacterBody body) {
            var selection = body ? body.GetComponent<PatrickFruitSelection>() : null;
            // Returns false when no body, selection, fruit skill or freezySkillDef is present, so
            // any missing piece counts as the healing fruit.
            return selection && selection.fruitSkill && freezySkillDef && selection.fruitSkill.skillDef == freezySkillDef;
        }

        public static GameObject Visual(CharacterBody body) {
            // Falls back to the normal fruit visual when the freezy prefab is missing.
            return IsFreezy(body) && PatrickAssets.freezyFruitVisualPrefab ? PatrickAssets.freezyFruitVisualPrefab : PatrickAssets.fruitVisualPrefab;
        }
    }
}
