/*
 * Checks that the cooking station, fermenter and smelter refuse forbidden items and fuel, and that
 * a smelter given no item skips a forbidden ore it would otherwise pick.
 */
using Xunit;

namespace CantTouchThis.Tests
{
    public class StationTests : PluginTest
    {
        [Fact]
        public void CookingStationRefusesForbiddenItemAndFuel()
        {
            CookingStation station = AddPrefab<CookingStation>("piece_cookingstation");
            station.m_fuelItem = Item("$wood");
            Forbid("$meat,$wood");

            Assert.False(station.OnUseItem(Player, Item("$meat").m_itemData));
            Assert.True(station.OnUseItem(Player, Item("$fish").m_itemData));
            // The station's fuel item is wood, which is forbidden, so adding fuel is refused; with
            // the meat refusal that makes two messages.
            Assert.False(station.OnAddFuelSwitch(Player));
            Assert.Equal(2, Messages.Length);
        }

        [Fact]
        public void FermenterRefusesForbiddenItem()
        {
            Fermenter fermenter = AddPrefab<Fermenter>("fermenter");
            Forbid("$meadbase");

            Assert.False(fermenter.AddItem(Player, Item("$meadbase").m_itemData));
            Assert.True(fermenter.AddItem(Player, Item("$winebase").m_itemData));
            Assert.Single(Messages);
        }

        [Fact]
        public void SmelterRefusesForbiddenOreInHandAndFuel()
        {
            Smelter smelter = AddSmelter(out ItemDrop.ItemData copperOre, out ItemDrop.ItemData tinOre);
            smelter.m_fuelItem = Item("$coal");
            Forbid("$copperore,$coal");

            // An ore in hand is checked by name: tin passes, while copper and the coal fuel are
            // refused.
            Assert.False(smelter.OnAddOre(Player, copperOre));
            Assert.True(smelter.OnAddOre(Player, tinOre));
            Assert.False(smelter.OnAddFuel(Player));
            Assert.Equal(2, Messages.Length);
        }

        [Fact]
        public void SmelterWithNothingInHandSwapsAForbiddenPick()
        {
            Smelter smelter = AddSmelter(out ItemDrop.ItemData copperOre, out ItemDrop.ItemData tinOre);
            Player.m_inventory.AddItem(copperOre);
            Player.m_inventory.AddItem(Item("$wood").m_itemData);
            Player.m_inventory.AddItem(tinOre);
            Forbid("$copperore");

            Assert.True(smelter.OnAddOre(Player, null));
            Assert.DoesNotContain(tinOre, Player.m_inventory.GetAllItems());
            Assert.Empty(Messages);

            // Now copperOre is the one accepted item left, since wood is in no conversion, so the
            // call fails, copper stays and one message is written.
            Assert.False(smelter.OnAddOre(Player, null));
            Assert.Contains(copperOre, Player.m_inventory.GetAllItems());
            Assert.Single(Messages);
        }

        private static Smelter AddSmelter(out ItemDrop.ItemData copperOre, out ItemDrop.ItemData tinOre)
        {
            Smelter smelter = AddPrefab<Smelter>("smelter");
            ItemDrop copper = Item("$copperore");
            ItemDrop tin = Item("$tinore");
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copper, m_to = Item("$copper") });
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = tin, m_to = Item("$tin") });
            copperOre = copper.m_itemData;
            tinOre = tin.m_itemData;
            return smelter;
        }
    }
}
