/*
 * Checks DamageTable.Get as a multiplier lookup whose row is the damage type and whose column is
 * the armor type, against four fixed cells.
 */
using Xunit;

namespace RALMELIO.Tests
{
    public class RuleTests
    {
        [Fact]
        public void DamageTableReadsDamageAsRowAndArmorAsColumn()
        {
            Assert.Equal(1.0f, DamageTable.Get(DamageType.Bala, ArmorType.Carne));
            Assert.Equal(0.2f, DamageTable.Get(DamageType.Bala, ArmorType.Blindado));
            Assert.Equal(1.8f, DamageTable.Get(DamageType.Eletrico, ArmorType.Blindado));
            Assert.Equal(10f, DamageTable.Get(DamageType.Vazio, ArmorType.Aereo));
        }
    }
}
