using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace CantTouchThis.Example
{
    /// <summary>
    /// Plays the host's part: loads the plug-in as BepInEx does, builds a small world, sets the settings
    /// as the server's sync does, and has the local player try each action once for each item.
    /// </summary>
    internal static class Program
    {
        private const ItemDrop.ItemData.ItemType Consumable = ItemDrop.ItemData.ItemType.Consumable;

        private static void Main(string[] args)
        {
            Type pluginType = Assembly.Load("CantTouchThis").GetTypes()
                .Single(type => type.IsDefined(typeof(BepInPlugin)));
            var plugin = (BaseUnityPlugin)new GameObject("BepInEx").AddComponent(pluginType);

            // Each Awake stores its component in a static instance; GetAvailableRecipes reads
            // ObjectDB.instance, so it must exist before the recipe list is read.
            ObjectDB objectDB = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            ZNetScene scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();

            ItemDrop raspberries = Item("$item_raspberries", Consumable);
            ItemDrop wood = Item("$item_wood");
            ItemDrop honey = Item("$item_honey");
            ItemDrop meadBase = Item("$item_meadbase");
            ItemDrop mead = Item("$item_mead", Consumable);
            ItemDrop rawMeat = Item("$item_meat_raw");
            ItemDrop cookedMeat = Item("$item_meat_cooked", Consumable);
            ItemDrop copperOre = Item("$item_copperore");
            ItemDrop tinOre = Item("$item_tinore");
            ItemDrop copper = Item("$item_copper");
            ItemDrop tin = Item("$item_tin");
            ItemDrop coal = Item("$item_coal");
            ItemDrop bronze = Item("$item_bronze");

            objectDB.m_recipes.Add(new Recipe { m_item = meadBase, m_resources = Requirements(honey) });
            objectDB.m_recipes.Add(new Recipe { m_item = bronze, m_resources = Requirements(copper, tin) });

            CookingStation cookingStation = Prefab<CookingStation>(scene, "piece_cookingstation");
            cookingStation.m_fuelItem = wood;
            cookingStation.m_conversion.Add(new CookingStation.ItemConversion { m_from = rawMeat, m_to = cookedMeat });
            Fermenter fermenter = Prefab<Fermenter>(scene, "fermenter");
            fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = meadBase, m_to = mead });
            Smelter smelter = Prefab<Smelter>(scene, "smelter");
            smelter.m_fuelItem = coal;
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copperOre, m_to = copper });
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = tinOre, m_to = tin });

            PieceTable pieceTable = new GameObject("Hammer").AddComponent<PieceTable>();
            // Category numbers become indexes in the build menu: the workbench goes in list 0 and
            // the forge in list 1, and the printed lists are joined with " | ".
            foreach ((string name, int category, ItemDrop resource) in
                     new[] { ("$piece_workbench", 0, wood), ("$piece_forge", 1, copper) })
            {
                Piece piece = Prefab<Piece>(scene, name.TrimStart('$'));
                piece.m_name = name;
                piece.m_category = category;
                piece.m_resources = Requirements(resource);
                pieceTable.m_pieces.Add(piece.gameObject);
            }

            Player player = new GameObject("Player").AddComponent<Player>();
            // OnCraftPressed adds the crafted item to Player.m_localPlayer's inventory, so this
            // must be set before crafting.
            Player.m_localPlayer = player;
            Inventory inventory = player.m_inventory;
            foreach (ItemDrop item in new[] { raspberries, cookedMeat, mead, rawMeat, meadBase, copperOre, tinOre })
                inventory.AddItem(item.m_itemData);

            // Bind with the same section and key returns the entry the plug-in already bound, so
            // setting Value here changes its setting as a server sync would; with no arguments
            // ElementAtOrDefault gives null.
            plugin.Config.Bind("Config", "Forbidden Items", (string)null).Value = args.ElementAtOrDefault(0);
            // bool.Parse throws unless the second argument is true or false, in any letter case.
            plugin.Config.Bind("Config", "Hide Forbidden Items in UI", false).Value =
                args.Length > 1 && bool.Parse(args[1]);

            Game game = new GameObject("_GameMain").AddComponent<Game>();
            game.Start();

            foreach (ItemDrop food in new[] { raspberries, cookedMeat, mead })
                Print($"eat {Name(food)}",
                    player.CanConsumeItem(food.m_itemData) && player.ConsumeItem(inventory, food.m_itemData));

            InventoryGui inventoryGui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            foreach (Recipe recipe in objectDB.m_recipes)
            {
                // OnCraftPressed returns nothing, so success is read from the inventory growing by
                // the crafted item.
                int count = inventory.GetAllItems().Count;
                inventoryGui.m_selectedRecipe.Recipe = recipe;
                inventoryGui.OnCraftPressed();
                Print($"craft {Name(recipe.m_item)}", inventory.GetAllItems().Count > count);
            }

            var available = new List<Recipe>();
            player.GetAvailableRecipes(ref available);
            Console.WriteLine($"recipe list: {string.Join(", ", available.Select(recipe => Name(recipe.m_item)))}");

            foreach (GameObject prefab in pieceTable.m_pieces)
            {
                prefab.TryGetComponent(out Piece piece);
                Print($"place {piece.m_name}", player.TryPlacePiece(piece));
            }

            pieceTable.UpdateAvailable();
            Console.WriteLine("build menu: " + string.Join(" | ",
                pieceTable.m_availablePiecesByCategory.Select(category =>
                    string.Join(", ", category.Select(piece => piece.m_name)))));

            Print($"cooking station, {Name(rawMeat)}", cookingStation.OnUseItem(player, rawMeat.m_itemData));
            Print($"cooking station, fuel {Name(wood)}", cookingStation.OnAddFuelSwitch(player));
            Print($"fermenter, {Name(meadBase)}", fermenter.AddItem(player, meadBase.m_itemData));

            // A copy of the inventory taken before the call; Except against the items after it
            // names what the smelter removed when given no item.
            List<ItemDrop.ItemData> before = [.. inventory.GetAllItems()];
            bool added = smelter.OnAddOre(player, null);
            string taken = string.Join(", ", before.Except(inventory.GetAllItems()).Select(item => item.m_shared.m_name));
            Print($"smelter, nothing in hand (took {taken})", added);
            foreach (ItemDrop ore in new[] { copperOre, tinOre })
                Print($"smelter, {Name(ore)} in hand", smelter.OnAddOre(player, ore.m_itemData));
            Print($"smelter, fuel {Name(coal)}", smelter.OnAddFuel(player));

            game.OnDestroy();
        }

        private static ItemDrop Item(string name, ItemDrop.ItemData.ItemType type = default)
        {
            ItemDrop item = new GameObject(name.TrimStart('$')).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            item.m_itemData.m_shared.m_itemType = type;
            item.m_itemData.m_dropPrefab = item.gameObject;
            return item;
        }

        private static Piece.Requirement[] Requirements(params ItemDrop[] items)
        {
            return items.Select(item => new Piece.Requirement { m_resItem = item }).ToArray();
        }

        /// <summary>
        /// Registers the prefab in the scene by name, replacing any earlier one of that name, and
        /// returns the new component.
        /// </summary>
        private static T Prefab<T>(ZNetScene scene, string name) where T : Component
        {
            var prefab = new GameObject(name);
            scene.m_namedPrefabs[name] = prefab;
            return prefab.AddComponent<T>();
        }

        private static string Name(ItemDrop item)
        {
            return item.m_itemData.m_shared.m_name;
        }

        private static void Print(string action, bool done)
        {
            Console.WriteLine($"{action}: {(done ? "done" : "refused")}");
        }
    }
}
