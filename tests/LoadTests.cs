/*
 * Checks that loading applied every patch method of the plug-in and bound both settings with their
 * expected defaults and admin-only flag.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CantTouchThis.Tests
{
    public class LoadTests : PluginTest
    {
        [Fact]
        public void LoadingPatchesTheGameAndBindsBothSettings()
        {
            MethodInfo[] patches = Plugin.GetType()
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(method => method.IsDefined(typeof(HarmonyPatch)))
                .ToArray();

            // Fourteen static non-public methods carry HarmonyPatch; each must appear among the
            // prefixes or postfixes of the method it names.
            Assert.Equal(14, patches.Length);
            foreach (MethodInfo patch in patches)
            {
                HarmonyMethod target = patch.GetCustomAttribute<HarmonyPatch>().info;
                Patches info = Harmony.GetPatchInfo(AccessTools.Method(target.declaringType, target.methodName));
                Assert.Contains(info.Prefixes.Concat(info.Postfixes), applied => applied.PatchMethod == patch);
            }

            // The entry already exists, so the "unbound" default is ignored and the plug-in's own
            // default, null, comes back.
            ConfigEntry<string> forbidden = Plugin.Config.Bind("Config", "Forbidden Items", "unbound");
            Assert.Null(forbidden.Value);
            Assert.True(forbidden.Description.Tags.OfType<ConfigurationManagerAttributes>().Single().IsAdminOnly);
            Assert.False(Plugin.Config.Bind("Config", "Hide Forbidden Items in UI", true).Value);
        }
    }
}
