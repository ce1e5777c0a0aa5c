using PatrickMod.Survivors.Patrick;
using Xunit;

namespace PatrickMod.Tests
{
    public class RulesTests
    {
        [Fact]
        public void FlopRulesCountOnlyDropsAndScaleLinearly()
        {
            Assert.Equal(6f, PatrickFlopRules.Accumulate(3f, 10f, 7f));
            Assert.Equal(3f, PatrickFlopRules.Accumulate(3f, 7f, 10f));
            Assert.Equal(4f, PatrickFlopRules.Accumulate(-5f, 10f, 6f));
            Assert.Equal(10f, PatrickFlopRules.Multiplier(60f, 0.15f), 4);
            Assert.Equal(1f, PatrickFlopRules.Multiplier(-20f, 0.15f));
            Assert.Equal(1f, PatrickFlopRules.Multiplier(20f, -1f));
        }

        [Fact]
        public void ThrowDamageAddsAChargeScaledShareOfMaximumHealth()
        {
            Assert.Equal(22f, PatrickThrowRules.EnemyImpactDamage(12f, 200f, 0.1f, 0.5f), 4);
            Assert.Equal(0f, PatrickThrowRules.EnemyImpactDamage(-12f, 200f, 0.1f, -1f));
            Assert.Equal(60f, PatrickThrowRules.EnemyImpactDamage(60f, -5f, 0.1f, 1f));
        }

        [Theory]
        [InlineData("NearbyDamageBonus", "Head", "ItemChest")]          // exact key before the face rule
        [InlineData("SprintOutOfCombat", "Foot.L", "ItemWaistL")]       // waist rule wins over the later foot rule
        [InlineData("Missile", "Chest", "ItemShoulderR")]               // only the exact key goes to the shoulder
        [InlineData("MissileVoid", "Hand.L", "ItemShoulderL")]          // caught by the earlier shoulder rule
        [InlineData("MissileLauncher", "Chest", "ItemBack")]            // longer keys fall to the back
        [InlineData("CritGlasses", "Head", "ItemFace")]
        [InlineData("Hoof", "CalfR", "ItemFootR")]
        [InlineData("Medkit", "ThighL", "ItemWaistL")]
        [InlineData("UnknownThing", "UpperArmL", "ItemWristL")]        // child rules only when no key rule matched
        [InlineData("UnknownThing", "Foot.R", "ItemFootR")]
        [InlineData("UnknownThing", "Stomach", "ItemBelly")]
        [InlineData(null, null, "ItemBack")]
        public void AnchorRulesKeepTheirPrecedenceAndSide(string key, string child, string anchor)
        {
            Assert.Equal(anchor, PatrickItemAnchorRules.Select(key, child));
        }
    }
}
