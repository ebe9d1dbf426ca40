/*
 * Checks the refusals on the player's side: eating, crafting and placing pieces with a forbidden
 * item. It also covers the hide setting for the recipe and build lists, how the forbidden list is
 * parsed, and the messages shown. Each test sets the list through Forbid and counts the lines
 * written by Player.Message.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;

namespace CantTouchThis.Tests
{
    public class PlayerTests : PluginTest
    {
        [Fact]
        public void ForbiddenListTakesTrimmedCaseSensitiveNames()
        {
            // The list splits on commas and trims each name, dropping empties, so this forbids
            // just "a" and "b"; matching is case-sensitive, so "A" passes.
            Forbid(" a, ,b ,,");

            Assert.False(Player.CanConsumeItem(Item("a", Consumable).m_itemData));
            Assert.False(Player.CanConsumeItem(Item("b", Consumable).m_itemData));
            Assert.True(Player.CanConsumeItem(Item("A", Consumable).m_itemData));
            Assert.True(Player.CanConsumeItem(Item("c", Consumable).m_itemData));
        }

        [Fact]
        public void ChangingTheListForgetsEarlierVerdicts()
        {
            ItemDrop a = Item("a", Consumable);
            Forbid("a");
            Assert.False(Player.CanConsumeItem(a.m_itemData));

            Forbid("b");
            // After the list changes, the earlier refusal of a must not stick; an empty list
            // forbids nothing.
            Assert.True(Player.CanConsumeItem(a.m_itemData));

            Forbid("");
            Assert.True(Player.CanConsumeItem(Item("b", Consumable).m_itemData));
        }

        [Fact]
        public void EatingAForbiddenConsumableIsRefused()
        {
            ItemDrop.ItemData mead = Item("$mead", Consumable).m_itemData;
            ItemDrop.ItemData berries = Item("$berries", Consumable).m_itemData;
            Player.m_inventory.AddItem(mead);
            Player.m_inventory.AddItem(berries);
            Forbid("$mead");

            Assert.False(Player.CanConsumeItem(mead));
            // ConsumeItem is refused on its own too, so mead stays while berries are removed; the
            // two refusals give two messages.
            Assert.False(Player.ConsumeItem(Player.m_inventory, mead));
            Assert.True(Player.ConsumeItem(Player.m_inventory, berries));
            Assert.Equal([mead], Player.m_inventory.GetAllItems());
            Assert.Equal(2, Messages.Length);
        }

        [Fact]
        public void OnlyTheLocalPlayerAndOnlyConsumablesAreStopped()
        {
            Forbid("$mead,$wood");
            Player other = new GameObject("Other").AddComponent<Player>();

            // other is not m_localPlayer, so it may eat mead; wood is a Material, so it is not
            // stopped either, and neither writes a message.
            Assert.True(other.CanConsumeItem(Item("$mead", Consumable).m_itemData));
            Assert.True(Player.CanConsumeItem(Item("$wood", Material).m_itemData));
            Assert.Empty(Messages);
        }

        [Fact]
        public void CraftingAForbiddenRecipeIsRefused()
        {
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            Recipe forbidden = AddRecipe(Item("$club"), Item("$wood"));
            Recipe allowed = AddRecipe(Item("$torch"), Item("$resin"));
            Forbid("$wood");

            gui.OnCraftPressed();
            gui.m_selectedRecipe.Recipe = forbidden;
            gui.OnCraftPressed();
            gui.m_selectedRecipe.Recipe = allowed;
            gui.OnCraftPressed();

            Assert.Equal([allowed.m_item.m_itemData], Player.m_inventory.GetAllItems());
            Assert.Single(Messages);
        }

        [Fact]
        public void HidingDropsForbiddenRecipesFromTheList()
        {
            AddRecipe(Item("$club"), Item("$wood"));
            Recipe allowed = AddRecipe(Item("$torch"), Item("$resin"));
            var available = new List<Recipe>();

            Forbid("$wood");
            Player.GetAvailableRecipes(ref available);
            // Without hide, the refused club still appears in the list.
            Assert.Equal(2, available.Count);

            available.Clear();
            Forbid("$wood", hide: true);
            Player.GetAvailableRecipes(ref available);
            Assert.Equal([allowed], available);
        }

        [Fact]
        public void BuildingAPieceListedOrMadeFromAForbiddenItemIsRefused()
        {
            Piece listed = AddPiece("$piece_forge", 0);
            Piece made = AddPiece("$piece_wall", 0, Item("$wood"));
            Piece allowed = AddPiece("$piece_stonewall", 0, Item("$stone"));
            Forbid("$piece_forge,$wood");
            Game.Start();

            // listed is forbidden by its own name and made by needing wood; both are refused, with
            // one message each.
            Assert.False(Player.TryPlacePiece(listed));
            Assert.False(Player.TryPlacePiece(made));
            Assert.True(Player.TryPlacePiece(allowed));
            Assert.Equal(2, Messages.Length);
        }

        [Fact]
        public void HidingDropsForbiddenPiecesFromEveryCategory()
        {
            PieceTable table = new GameObject("Hammer").AddComponent<PieceTable>();
            Piece allowed = AddPiece("$piece_stonewall", 0, Item("$stone"));
            table.m_pieces.AddRange(new[]
            {
                allowed, AddPiece("$piece_wall", 0, Item("$wood")), AddPiece("$piece_forge", 1)
            }.Select(piece => piece.gameObject));

            Forbid("$piece_forge,$wood");
            Game.Start();
            table.UpdateAvailable();
            // Without hide, category 0 holds the stone wall and the wall and category 1 the forge;
            // with hide, the now empty category 1 list stays in place.
            Assert.Equal([2, 1], table.m_availablePiecesByCategory.Select(category => category.Count));

            Forbid("$piece_forge,$wood", hide: true);
            table.UpdateAvailable();
            Assert.Equal([[allowed], []], table.m_availablePiecesByCategory);
        }

        [Fact]
        public void MessagesAreTranslatedAndNameTheItem()
        {
            ItemDrop.ItemData mead = Item("$mead", Consumable).m_itemData;
            Forbid("$mead");

            // Across 300 refusals the test expects 14 different messages, 13 of them naming
            // "$mead", with no placeholder or untranslated message key left.
            for (int i = 0; i < 300; i++)
                Player.CanConsumeItem(mead);

            string[] messages = Messages.Distinct().ToArray();
            Assert.Equal(14, messages.Length);
            Assert.Equal(13, messages.Count(message => message.Contains("$mead")));
            Assert.DoesNotContain(messages, message => message.Contains("{item_name}") || message.Contains("$message"));
        }

        private static Piece AddPiece(string name, int category, params ItemDrop[] resources)
        {
            // Registered under its name with the $ token, for example "$piece_forge".
            Piece piece = AddPrefab<Piece>(name);
            piece.m_name = name;
            piece.m_category = category;
            piece.m_resources = Requirements(resources);
            return piece;
        }
    }
}
