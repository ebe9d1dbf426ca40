/*
 * Provides the shared setup for the plug-in tests. The plug-in, game, object database, scene and
 * player are static, so they are built once and kept across tests. The constructor empties the
 * inventory, recipes and prefabs, stops the game and captures console output, and Dispose restores
 * the console and clears the settings. Parallel runs are turned off because every test shares
 * these objects and the console.
 */
using BepInEx;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CantTouchThis.Tests
{
    /// <summary>
    /// Loads the plug-in once, as BepInEx does, beside the game's objects. Each test fills the world it
    /// needs, sets the plug-in's settings as the server's sync does and reads what the player is told.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        /// <summary>
        /// AddComponent runs the plug-in's Awake, as BepInEx would, before the first test uses this
        /// class.
        /// </summary>
        protected static readonly BaseUnityPlugin Plugin = (BaseUnityPlugin)new GameObject("BepInEx")
            .AddComponent(Assembly.Load("CantTouchThis").GetTypes().Single(t => t.IsDefined(typeof(BepInPlugin))));

        protected static readonly Game Game = new GameObject("_GameMain").AddComponent<Game>();
        protected static readonly ObjectDB ObjectDB = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        protected static readonly ZNetScene Scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
        protected static readonly Player Player = new GameObject("Player").AddComponent<Player>();

        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _messages = new StringWriter();

        protected PluginTest()
        {
            Player.m_localPlayer = Player;
            Player.m_inventory.GetAllItems().Clear();
            ObjectDB.m_recipes.Clear();
            Scene.m_namedPrefabs.Clear();
            // The game is stopped before each test, so a test that needs the game's start-up data
            // calls Game.Start itself after filling the world.
            Game.OnDestroy();
            // Player.Message writes to the console, so each message becomes a line in _messages.
            Console.SetOut(_messages);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            // Forbid(null) also sets hide back to false, so the next test starts with no list.
            Forbid(null);
        }

        /// <summary>
        /// One entry per written line, with blank lines dropped.
        /// </summary>
        protected string[] Messages => _messages.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);

        protected static void Forbid(string items, bool hide = false)
        {
            // Bind returns the plug-in's existing entries, and setting Value raises SettingChanged
            // only when the value differs, as a server sync would.
            Plugin.Config.Bind("Config", "Forbidden Items", (string)null).Value = items;
            Plugin.Config.Bind("Config", "Hide Forbidden Items in UI", false).Value = hide;
        }

        protected static ItemDrop Item(string name, ItemDrop.ItemData.ItemType type = default)
        {
            var prefab = new GameObject(name.TrimStart('$'));
            var item = prefab.AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            item.m_itemData.m_shared.m_itemType = type;
            item.m_itemData.m_dropPrefab = prefab;
            return item;
        }

        protected static Piece.Requirement[] Requirements(params ItemDrop[] items)
        {
            return items.Select(item => new Piece.Requirement { m_resItem = item }).ToArray();
        }

        protected static Recipe AddRecipe(ItemDrop output, params ItemDrop[] inputs)
        {
            var recipe = new Recipe { m_item = output, m_resources = Requirements(inputs) };
            ObjectDB.m_recipes.Add(recipe);
            return recipe;
        }

        protected static T AddPrefab<T>(string name) where T : Component
        {
            var prefab = new GameObject(name);
            Scene.m_namedPrefabs[name] = prefab;
            return prefab.AddComponent<T>();
        }
    }
}
