/*
 * Maps an item key and a child name to an anchor slot for showing worn items. Item-key rules run
 * first in a fixed order and the first match wins. Child-name rules apply only when no key rule
 * matched, and ItemBack is the fallback.
 */
using System;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickItemAnchorRules
    {
        public static string Select(string key, string child)
        {
            string lowerKey = (key ?? "").ToLowerInvariant();
            string lowerChild = (child ?? "").ToLowerInvariant();
            // Only the child name decides the side. Any name ending in "l", such as "foot.l",
            // gives the left slot; every other name, including one ending in "r", gives the right.
            bool left = lowerChild.EndsWith("l") || lowerChild.EndsWith("left");
            // This exact match runs before the face rules below, which also list this key, so the
            // key always lands on ItemChest.
            if (lowerKey == "nearbydamagebonus") return "ItemChest";

            if (Has(lowerKey, "ghostonkill", "sprintwisp", "critdamage")) return "ItemFace";
            if (Has(lowerKey, "halfspeeddoublehealth", "halfattackspeedhalfcooldowns", "warcryonmultikill",
                "utilityskillmagazine", "goldgat", "bfg", "missilevoid")) return left ? "ItemShoulderL" : "ItemShoulderR";
            if (Has(lowerKey, "jetpack", "lunarwings", "armorreductiononhit", "cursedbook", "strengthenburn"))
                return "ItemBack";
            if (Has(lowerKey, "firering", "icering", "elementalring", "pearl")) return left ? "ItemWristL" : "ItemWristR";
            // Order decides overlaps: "sprintoutofcombat" matches here and goes to the waist, so
            // the foot rule below that also lists it is never reached for that key.
            if (Has(lowerKey, "sprintoutofcombat", "sprintbonus", "stunchanceonhit", "shockdamageaura",
                "sharedsuffering", "moneyloan", "lowerpricedchests", "speedonpickup")) return left ? "ItemWaistL" : "ItemWaistR";
            if (Has(lowerKey, "elitesecretspeed")) return "ItemHeadTop";
            if (Has(lowerKey, "glasses", "oculus", "critglasses", "stun", "nearbydamagebonus")) return "ItemFace";
            if (Has(lowerKey, "hoof", "sprintoutofcombat", "fallboots", "jumpboots"))
                return left ? "ItemFootL" : "ItemFootR";
            if (Has(lowerKey, "feather", "brainstalk", "crown", "mushroom", "headstomp")) return "ItemHeadTop";
            if (Has(lowerKey, "alienhead", "clover")) return "ItemHeadSide";
            if (Has(lowerKey, "syringe", "attackspeedoncrit")) return left ? "ItemShoulderL" : "ItemShoulderR";
            // Only the exact key "missile" goes to the right shoulder. Longer keys containing it
            // fall to the back rule below, except "missilevoid", which the shoulder rule above
            // already caught.
            if (lowerKey == "missile") return "ItemShoulderR";
            if (Has(lowerKey, "missile", "equipmentmagazine", "chainlightning", "explodedeath")) return "ItemBack";
            if (Has(lowerKey, "bleedonhit", "dagger", "stickybomb", "crowbar", "firework", "secondaryskillmagazine"))
                return left ? "ItemWristL" : "ItemWristR";
            if (Has(lowerKey, "medkit", "tooth", "goldon", "bonusgold", "bandolier", "squid"))
                return left ? "ItemWaistL" : "ItemWaistR";
            if (Has(lowerKey, "armorplate", "heart", "bear", "barrieron", "healwhile")) return "ItemBelly";

            // Example: "upperarml" matches no foot, face, head or shoulder term, then contains
            // "arm", so it gives ItemWristL.
            if (Has(lowerChild, "foot", "calf", "toe")) return left ? "ItemFootL" : "ItemFootR";
            if (Has(lowerChild, "jaw", "eye", "face")) return "ItemFace";
            if (Has(lowerChild, "head", "neck")) return "ItemHeadTop";
            if (lowerChild.Contains("shoulder")) return left ? "ItemShoulderL" : "ItemShoulderR";
            if (Has(lowerChild, "hand", "arm", "wrist")) return left ? "ItemWristL" : "ItemWristR";
            if (Has(lowerChild, "hip", "pelvis", "thigh")) return left ? "ItemWaistL" : "ItemWaistR";
            if (Has(lowerChild, "stomach", "belly")) return "ItemBelly";
            if (lowerChild.Contains("chest")) return "ItemChest";
            return "ItemBack";
        }

        /// <summary>
        /// An ordinal, case-sensitive substring test; both inputs are lower-cased first to match
        /// the lower-case terms.
        /// </summary>
        private static bool Has(string text, params string[] terms) =>
            Array.Exists(terms, text.Contains);
    }
}
