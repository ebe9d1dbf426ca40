/*
 * Stops the local player from consuming, crafting, placing or feeding to stations any item named
 * in a comma-separated config list, or any item derived from one through recipes, station
 * conversions or build requirements. Harmony prefixes cancel the game's method by returning false
 * and show a random localized taunt, while postfixes can strip such recipes and pieces from menus.
 * IsForbidden memoises a depth-first walk over CraftingDataCache's reverse maps, which are rebuilt
 * on Game.Start and dropped on Game.OnDestroy. ResetForbiddenItems must run before any IsForbidden
 * call because it creates the memo sets; Awake does this before applying the patches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace CantTouchThis
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, "2.30.0")]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
    internal class CantTouchThis : BaseUnityPlugin
    {
        public const string PluginGUID = "de.syvavan.CantTouchThis";
        public const string PluginName = "CantTouchThis";
        public const string PluginVersion = "0.0.1";

        /// <summary>
        /// Awake registers the English strings here, and GetMessage translates through the same
        /// object.
        /// </summary>
        private static readonly CustomLocalization Localization =
            LocalizationManager.Instance.GetLocalization();

        /// <summary>
        /// Produces the keys message1 through message14 to match the fourteen entries added in
        /// Awake. A new entry in that dictionary is never picked unless this range grows with it.
        /// </summary>
        private static readonly string[] MessageKeys =
            Enumerable.Range(1, 14).Select(i => $"message{i}").ToArray();

        /// <summary>
        /// Kept so the static Message method has a MonoBehaviour on which to start the
        /// delayed-message coroutine.
        /// </summary>
        private static CantTouchThis _instance;

        private static ConfigEntry<string> _forbiddenItemsConfig;
        private static ConfigEntry<bool> _hideForbiddenItemsConfig;

        /// <summary>
        /// Holds the trimmed names from config, matched ordinally, so "a" and "A" are different
        /// entries.
        /// </summary>
        private static HashSet<string> _forbiddenItemsSet;
        /// <summary>
        /// These two sets memoise IsForbidden verdicts in both directions, so a repeated name skips
        /// the recursive walk.
        /// </summary>
        private static HashSet<string> _forbiddenItemsCache;
        private static HashSet<string> _allowedItemsCache;

        private void Awake()
        {
            _instance = this;

            Localization.AddTranslation("English", new Dictionary<string, string>
            {
                { "message1", "Odin forbids {item_name}" },
                { "message2", "Even Loki wouldn't touch {item_name}" },
                { "message3", "The gods frown upon your desire for {item_name}" },
                { "message4", "{item_name}? Not in this realm" },
                { "message5", "Valhalla has {item_name}. You do not" },
                { "message6", "A raven whispers: {item_name} is not for you" },
                { "message7", "The Allfather says no to {item_name}" },
                { "message8", "You stare at {item_name}. It stares back. You walk away" },
                { "message9", "You can look at {item_name} but you can't touch" },
                { "message10", "Can't touch this" },
                { "message11", "Stop! {item_name} time. Oh wait..." },
                { "message12", "You shall not {item_name}" },
                { "message13", "Imagine using {item_name}" },
                { "message14", "{item_name}? In this economy?" }
            });

            // The null default leaves the list empty, so nothing is forbidden until a value is
            // set.
            _forbiddenItemsConfig = Config.Bind(
                "Config",
                "Forbidden Items",
                (string)null,
                new ConfigDescription(
                    "Comma separated list of forbidden items. " +
                    "Syncs from server. Evaluated at runtime when changed.",
                    null,
                    new ConfigurationManagerAttributes { IsAdminOnly = true }
                )
            );

            // Whenever the value changes, this reparses the list and empties both memo sets, so
            // verdicts reflect the new list on the next check.
            _forbiddenItemsConfig.SettingChanged += (_, _) => ResetForbiddenItems();
            // This has to run before any patch fires, because IsForbidden reads the memo sets this
            // call creates.
            ResetForbiddenItems();

            // This value is read on every menu refresh, so toggling it takes effect the next time
            // the game rebuilds a recipe or piece list.
            _hideForbiddenItemsConfig = Config.Bind(
                "Config",
                "Hide Forbidden Items in UI",
                false,
                new ConfigDescription(
                    "Forbidden items will not show up in the crafting and building " +
                    "menu when enabled. Client side only.",
                    null,
                    new ConfigurationManagerAttributes { IsAdminOnly = false }
                )
            );

            // Patches every Harmony-attributed static method in this class, using the plugin GUID
            // as the Harmony id.
            Harmony.CreateAndPatchAll(typeof(CantTouchThis), PluginGUID);
        }

        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPostfix]
        private static void PostfixGameStart()
        {
            // Rebuilds the three maps from the current ObjectDB and ZNetScene. Any source that is
            // absent at this point leaves its map empty.
            CraftingDataCache.Build();
            // Verdicts resolved against the earlier data are forgotten with it.
            ResetForbiddenItems();
        }

        [HarmonyPatch(typeof(Game), "OnDestroy")]
        [HarmonyPostfix]
        private static void PostfixGameDestroy()
        {
            // Drops the maps, so the next Get() builds new ones from whatever game state exists at
            // that moment.
            CraftingDataCache.Invalidate();
        }

        [HarmonyPatch(typeof(Player), "CanConsumeItem")]
        [HarmonyPrefix]
        private static bool PrefixPlayerCanConsumeItem(Player __instance, ItemDrop.ItemData item)
        {
            // Returning false skips the original method, and the bool result keeps its default of
            // false, so the item reports as not consumable.
            return CheckConsumption(__instance, item);
        }

        [HarmonyPatch(typeof(Player), "ConsumeItem")]
        [HarmonyPrefix]
        private static bool PrefixPlayerConsumeItem(Player __instance, ItemDrop.ItemData item)
        {
            return CheckConsumption(__instance, item);
        }

        /// <summary>
        /// Lets every non-local Player through, as well as every non-consumable item even if it is
        /// listed. For example, a listed weapon is still usable. Returning true lets the original
        /// method run.
        /// </summary>
        private static bool CheckConsumption(Player player, ItemDrop.ItemData item)
        {
            // Unity's bool conversion treats a destroyed local player like null, so without a live
            // local player nothing is blocked.
            if (!Player.m_localPlayer || Player.m_localPlayer != player)
                return true;

            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
                return true;

            // The config entries must match m_shared.m_name exactly, after trimming.
            if (IsForbidden(item.m_shared.m_name))
            {
                Message(item.m_shared.m_name);
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(InventoryGui), "OnCraftPressed")]
        [HarmonyPrefix]
        private static bool PrefixOnCraftPressed(InventoryGui __instance)
        {
            // No recipe may be selected, and a recipe may lack an output item. In either case
            // crafting proceeds unchecked.
            Recipe recipe = __instance.m_selectedRecipe.Recipe;
            if (recipe?.m_item == null)
                return true;

            string name = recipe.m_item.m_itemData.m_shared.m_name;

            if (IsForbidden(name))
            {
                Message(name);
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(Player), "GetAvailableRecipes")]
        [HarmonyPostfix]
        private static void PostfixGetAvailableRecipes(ref List<Recipe> available)
        {
            if (!_hideForbiddenItemsConfig.Value)
                return;

            // Filters the game's list in place after it is built, so hidden recipes never reach
            // the crafting menu. Derived items are removed as well: if X is listed and Y's recipe
            // needs X, then Y disappears too.
            available.RemoveAll(recipe =>
            {
                if (recipe?.m_item == null)
                    return false;
                return IsForbidden(recipe.m_item.m_itemData.m_shared.m_name);
            });
        }

        [HarmonyPatch(typeof(Player), "TryPlacePiece")]
        [HarmonyPrefix]
        private static bool PrefixTryPlacePiece(Player __instance, Piece piece)
        {
            if (!Player.m_localPlayer || Player.m_localPlayer != __instance)
                return true;

            if (piece == null)
                return true;

            if (IsPieceForbidden(piece))
            {
                // The message names the piece itself, even when the block comes from one of its
                // requirements.
                Message(piece.m_name);
                return false;
            }

            return true;
        }

        [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
        [HarmonyPostfix]
        private static void PostfixUpdateAvailable(PieceTable __instance)
        {
            if (!_hideForbiddenItemsConfig.Value)
                return;

            // Each category list is pruned in place after the game fills it, using the same test
            // that blocks placement.
            foreach (List<Piece> category in __instance.m_availablePiecesByCategory)
            {
                category.RemoveAll(IsPieceForbidden);
            }
        }

        /// <summary>
        /// A piece is forbidden if its own name resolves as forbidden or if any build requirement
        /// does. Each requirement goes through IsForbidden, so a piece needing an item crafted from
        /// a listed item is also blocked.
        /// </summary>
        private static bool IsPieceForbidden(Piece piece)
        {
            if (piece == null)
                return false;

            if (IsForbidden(piece.m_name))
                return true;

            foreach (string requirement in
                     CraftingDataCache.Get().GetPieceRequirements(piece.m_name))
            {
                if (IsForbidden(requirement))
                    return true;
            }

            return false;
        }

        [HarmonyPatch(typeof(CookingStation), "OnUseItem")]
        [HarmonyPrefix]
        private static bool PrefixCookingStationUseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // The cast yields null for non-player users, and CheckStationInput lets those through.
            return CheckStationInput(user as Player, item);
        }

        [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
        [HarmonyPrefix]
        private static bool PrefixCookingStationAddFuel(CookingStation __instance, Humanoid user)
        {
            // For fuel, the check uses the station's configured fuel item, not the item in the
            // player's hand.
            if (user is not Player player)
                return true;

            if (!Player.m_localPlayer || Player.m_localPlayer != player)
                return true;

            if (__instance.m_fuelItem == null)
                return true;

            if (!IsForbidden(__instance.m_fuelItem.m_itemData.m_shared.m_name))
                return true;

            // The message is delayed so it appears after the station's own feedback for the same
            // interaction.
            Message(__instance.m_fuelItem.m_itemData.m_shared.m_name, true);
            return false;
        }

        [HarmonyPatch(typeof(Fermenter), "AddItem")]
        [HarmonyPrefix]
        private static bool PrefixFermenterAddItem(Humanoid user, ItemDrop.ItemData item)
        {
            return CheckStationInput(user as Player, item);
        }

        [HarmonyPatch(typeof(Smelter), "OnAddOre")]
        [HarmonyPrefix]
        private static bool PrefixSmelterAddOre(Humanoid user, ItemDrop.ItemData item)
        {
            if (item == null)
                return true;
            return CheckStationInput(user as Player, item);
        }

        [HarmonyPatch(typeof(Smelter), "FindCookableItem")]
        [HarmonyPostfix]
        private static void PostfixFindCookableItem(
            Smelter __instance,
            Inventory inventory,
            ref ItemDrop.ItemData __result
        )
        {
            // When the game found nothing to process, there is nothing to replace.
            if (__result == null)
                return;

            if (!IsForbidden(__result.m_shared.m_name))
                return;

            string itemName = __result.m_shared.m_name;

            // Replaces a forbidden pick with the first other inventory item that the smelter
            // accepts and that is not forbidden. For example, with forbidden A and allowed B both
            // accepted, B is returned.
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item == __result)
                    continue;
                // This skips other stacks of the same forbidden item, which would fail the same
                // test.
                if (item.m_shared.m_name == __result.m_shared.m_name)
                    continue;
                // The smelter's own filter is applied by prefab name, so a substitute is one the
                // station would have taken anyway.
                if (!__instance.IsItemAllowed(item.m_dropPrefab.name))
                    continue;
                if (IsForbidden(item.m_shared.m_name))
                    continue;

                __result = item;
                return;
            }

            // Returning null makes the smelter behave as though the inventory held nothing it can
            // process.
            __result = null;
            // Delayed by one frame, so this message follows the station's own feedback for the
            // same interaction rather than being shown alongside it.
            Message(itemName, true);
        }

        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        [HarmonyPrefix]
        private static bool PrefixSmelterAddFuel(Smelter __instance, Humanoid user)
        {
            if (user is not Player player)
                return true;

            if (!Player.m_localPlayer || Player.m_localPlayer != player)
                return true;

            if (__instance.m_fuelItem == null)
                return true;

            if (!IsForbidden(__instance.m_fuelItem.m_itemData.m_shared.m_name))
                return true;

            Message(__instance.m_fuelItem.m_itemData.m_shared.m_name, true);
            return false;
        }

        /// <summary>
        /// This is the shared gate for station inputs: non-players, remote players and null items
        /// pass, and only a forbidden item from the local player cancels the call, with an
        /// immediate message.
        /// </summary>
        private static bool CheckStationInput(Player player, ItemDrop.ItemData item)
        {
            if (player == null)
                return true;

            if (!Player.m_localPlayer || Player.m_localPlayer != player)
                return true;

            if (item == null)
                return true;

            if (IsForbidden(item.m_shared.m_name))
            {
                Message(item.m_shared.m_name);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Parsing " A, ,B ,A" gives {"A","B"}: entries are trimmed, blanks dropped and duplicates
        /// merged. Replacing both memo sets discards every earlier verdict.
        /// </summary>
        private static void ResetForbiddenItems()
        {
            _forbiddenItemsCache = [];
            _allowedItemsCache = [];

            if (string.IsNullOrEmpty(_forbiddenItemsConfig.Value))
            {
                _forbiddenItemsSet = [];
            }
            else
            {
                _forbiddenItemsSet = _forbiddenItemsConfig.Value
                    .Split(',')
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrEmpty(s))
                    .ToHashSet(StringComparer.Ordinal);
            }

            // Logs only the count of entries, not their names.
            Logger.LogDebug($"Forbidden items: {_forbiddenItemsSet.Count}");
        }

        private static bool IsForbidden(string itemName)
        {
            // The two memo sets are cleared by ResetForbiddenItems, on a config change and when
            // Game.Start rebuilds the crafting cache, so no answer computed before it survives.
            if (_forbiddenItemsCache.Contains(itemName))
                return true;
            if (_allowedItemsCache.Contains(itemName))
                return false;

            // Each top-level query starts with a fresh visited set, so a name visited while
            // resolving one item never skews the answer for another. The result is memoised per
            // name until the next ResetForbiddenItems.
            bool result = ResolveItemForbidden(itemName, []);

            if (result)
                _forbiddenItemsCache.Add(itemName);
            else
                _allowedItemsCache.Add(itemName);

            return result;
        }

        /// <summary>
        /// Searches depth-first from an output toward its inputs. Forbidden status spreads from
        /// ingredients and sources to products, never the other way, so listing a product leaves
        /// its ingredients usable. The visited set stops cycles: if X is made from Y and Y is
        /// converted from X, the second visit of X returns false instead of recursing forever,
        /// because X is already being explored further up.
        /// </summary>
        private static bool ResolveItemForbidden(string itemName, HashSet<string> visited)
        {
            if (!visited.Add(itemName))
                return false;
            if (_forbiddenItemsSet.Contains(itemName))
                return true;

            // Get() builds the maps lazily if they were invalidated, so this call never returns
            // null.
            CraftingDataCache cache = CraftingDataCache.Get();

            foreach (string ingredient in cache.GetRecipeIngredients(itemName))
            {
                if (ResolveItemForbidden(ingredient, visited))
                    return true;
            }

            // Conversion sources are the station inputs that turn into this item, which makes a
            // cooked or smelted product forbidden when its raw input is listed.
            foreach (string source in cache.GetConversionSources(itemName))
            {
                if (ResolveItemForbidden(source, visited))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Without a local player, no message is shown. The delayed path runs its coroutine on the
        /// plugin instance, which Awake sets.
        /// </summary>
        private static void Message(string itemName, bool delayed = false)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
                return;

            string message = GetMessage(itemName);
            if (delayed)
            {
                _instance.StartCoroutine(DelayedMessage(message));
                return;
            }

            player.Message(MessageHud.MessageType.Center, message);
        }

        private static IEnumerator DelayedMessage(string message)
        {
            // Waits one frame before showing the message.
            yield return null;

            // The player may be gone after that frame, hence the null-conditional call.
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, message);
        }

        private static string GetMessage(string itemName)
        {
            // Unity's integer Random.Range excludes the upper bound, so the index runs from 0 to
            // 13.
            string key = MessageKeys[UnityEngine.Random.Range(0, MessageKeys.Length)];
            // Translation keys carry a "$" prefix. message10 has no placeholder, so that taunt
            // omits the item name.
            return Localization.TryTranslate("$" + key).Replace("{item_name}", itemName);
        }
    }

    /// <summary>
    /// Holds three reverse maps: each maps an output item or piece name to the names of its inputs.
    /// One shared instance serves as a lazy singleton that Build replaces and Invalidate clears.
    /// </summary>
    internal class CraftingDataCache
    {
        private static CraftingDataCache _instance;

        private readonly Dictionary<string, List<string>> _recipeIngredients;
        private readonly Dictionary<string, List<string>> _conversionSources;
        private readonly Dictionary<string, List<string>> _pieceRequirements;

        /// <summary>
        /// Builds all three maps at once, each from the game state present at construction.
        /// </summary>
        private CraftingDataCache()
        {
            _recipeIngredients = BuildRecipeCache();
            _conversionSources = BuildConversionCache();
            _pieceRequirements = BuildPieceCache();
        }

        public static void Build()
        {
            _instance = new CraftingDataCache();
        }

        public static CraftingDataCache Get()
        {
            if (_instance == null)
            {
                _instance = new CraftingDataCache();
            }
            return _instance;
        }

        public static void Invalidate()
        {
            _instance = null;
        }

        /// <summary>
        /// Unknown names yield an empty sequence rather than null, so callers can enumerate the
        /// result without checking it. The stored list itself is returned, and callers only read
        /// it.
        /// </summary>
        public IEnumerable<string> GetRecipeIngredients(string outputItemName)
        {
            return _recipeIngredients.TryGetValue(outputItemName, out List<string> ingredients)
                ? ingredients
                : Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetConversionSources(string outputItemName)
        {
            return _conversionSources.TryGetValue(outputItemName, out List<string> sources)
                ? sources
                : Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetPieceRequirements(string pieceName)
        {
            return _pieceRequirements.TryGetValue(pieceName, out List<string> requirements)
                ? requirements
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Maps each recipe output to all of its requirement items. When several recipes produce
        /// the same item, their ingredients are appended under one key.
        /// </summary>
        private static Dictionary<string, List<string>> BuildRecipeCache()
        {
            Logger.LogDebug("Creating RecipeCache");
            var dict = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            // Without an ObjectDB the map stays empty, so no item counts as derived through
            // recipes until the next build.
            if (ObjectDB.instance == null)
                return dict;

            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                if (recipe.m_item == null)
                    continue;

                string outputName = recipe.m_item.m_itemData.m_shared.m_name;

                foreach (Piece.Requirement req in recipe.m_resources)
                {
                    if (req.m_resItem == null)
                        continue;
                    string ingredientName = req.m_resItem.m_itemData.m_shared.m_name;
                    AddEntry(dict, outputName, ingredientName);
                }
            }

            return dict;
        }

        private static Dictionary<string, List<string>> BuildConversionCache()
        {
            Logger.LogDebug("Creating ConversionDataCache");
            var dict = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            if (ZNetScene.instance == null)
                return dict;

            // A prefab's three station components are checked independently, so one prefab can
            // contribute conversions from more than one station type.
            foreach (GameObject prefab in ZNetScene.instance.m_namedPrefabs.Values)
            {
                if (!prefab)
                    continue;

                if (prefab.TryGetComponent(out CookingStation cookingStation))
                {
                    foreach (CookingStation.ItemConversion conversion in cookingStation.m_conversion)
                    {
                        // Conversions missing either end are skipped, since they cannot link two
                        // names.
                        if (conversion.m_from == null || conversion.m_to == null)
                            continue;
                        AddEntry(
                            dict,
                            conversion.m_to.m_itemData.m_shared.m_name,
                            conversion.m_from.m_itemData.m_shared.m_name
                        );
                    }
                }

                if (prefab.TryGetComponent(out Fermenter fermenter))
                {
                    foreach (Fermenter.ItemConversion conversion in fermenter.m_conversion)
                    {
                        if (conversion.m_from == null || conversion.m_to == null)
                            continue;
                        AddEntry(
                            dict,
                            conversion.m_to.m_itemData.m_shared.m_name,
                            conversion.m_from.m_itemData.m_shared.m_name
                        );
                    }
                }

                if (prefab.TryGetComponent(out Smelter smelter))
                {
                    foreach (Smelter.ItemConversion conversion in smelter.m_conversion)
                    {
                        if (conversion.m_from == null || conversion.m_to == null)
                            continue;
                        AddEntry(
                            dict,
                            conversion.m_to.m_itemData.m_shared.m_name,
                            conversion.m_from.m_itemData.m_shared.m_name
                        );
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Maps each piece name to the items its build cost requires. Pieces without resources get
        /// no entry, and the lookup then yields an empty sequence.
        /// </summary>
        private static Dictionary<string, List<string>> BuildPieceCache()
        {
            Logger.LogDebug("Creating PieceCache");
            var dict = new Dictionary<string, List<string>>(StringComparer.Ordinal);

            if (ZNetScene.instance == null)
                return dict;

            foreach (GameObject prefab in ZNetScene.instance.m_namedPrefabs.Values)
            {
                if (!prefab || !prefab.TryGetComponent(out Piece piece))
                    continue;
                if (piece.m_resources == null || piece.m_resources.Length == 0)
                    continue;

                foreach (Piece.Requirement req in piece.m_resources)
                {
                    if (req.m_resItem == null)
                        continue;
                    AddEntry(dict, piece.m_name, req.m_resItem.m_itemData.m_shared.m_name);
                }
            }

            return dict;
        }

        /// <summary>
        /// Appends without deduplication, so a name may appear more than once under a key. Lookups
        /// only scan these lists, so duplicates do not change any verdict.
        /// </summary>
        private static void AddEntry(
            Dictionary<string, List<string>> dict,
            string key,
            string value
        )
        {
            Logger.LogDebug($"Adding {key}: {value}");

            if (!dict.TryGetValue(key, out List<string> list))
            {
                list = [];
                dict[key] = list;
            }

            list.Add(value);
        }
    }
}
