/*
 * Checks that forbidding spreads from an item to what recipes and station conversions make from
 * it, and that this set is rebuilt when the game restarts.
 */
using Xunit;
using static ItemDrop.ItemData.ItemType;

namespace CantTouchThis.Tests
{
    public class CraftingDataTests : PluginTest
    {
        [Fact]
        public void ItemsMadeOrConvertedFromAForbiddenItemAreForbiddenAndCyclesEnd()
        {
            ItemDrop honey = Item("$honey");
            ItemDrop meadBase = Item("$meadbase");
            ItemDrop cooked = Item("$cookedbase");
            ItemDrop mead = Item("$mead");
            ItemDrop bar = Item("$bar", Consumable);
            ItemDrop berries = Item("$berries", Consumable);
            // The chain runs from honey to mead base by recipe, then through the cooking station,
            // fermenter and smelter to bar; berries and mead base make each other, so the walk
            // must stop on a cycle.
            AddRecipe(meadBase, berries, honey);
            AddRecipe(berries, meadBase);
            AddPrefab<CookingStation>("piece_cookingstation").m_conversion
                .Add(new CookingStation.ItemConversion { m_from = meadBase, m_to = cooked });
            AddPrefab<Fermenter>("fermenter").m_conversion
                .Add(new Fermenter.ItemConversion { m_from = cooked, m_to = mead });
            AddPrefab<Smelter>("smelter").m_conversion
                .Add(new Smelter.ItemConversion { m_from = mead, m_to = bar });
            Forbid("$honey");
            Game.Start();

            Assert.False(Player.CanConsumeItem(bar.m_itemData));

            // With only bar forbidden, berries stay allowed: forbidding runs from inputs to
            // outputs, not back.
            Forbid("$bar");
            Assert.True(Player.CanConsumeItem(berries.m_itemData));
        }

        [Fact]
        public void GameRestartPicksUpNewWorldData()
        {
            ItemDrop honey = Item("$honey");
            ItemDrop mead = Item("$mead", Consumable);
            ItemDrop cake = Item("$cake", Consumable);
            Forbid("$honey");
            Game.Start();
            Assert.True(Player.CanConsumeItem(mead.m_itemData));

            Game.OnDestroy();
            AddRecipe(cake, honey);
            // Cake is expected to be refused right after its recipe is added while the game is
            // stopped; mead, allowed before, must be refused once Start runs again.
            Assert.False(Player.CanConsumeItem(cake.m_itemData));

            AddRecipe(mead, honey);
            Game.Start();
            Assert.False(Player.CanConsumeItem(mead.m_itemData));
        }
    }
}
