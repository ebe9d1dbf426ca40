// Jotunn (small working replacement): the localization, logging and config-sync members the plug-in uses.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogDebug(object data)
        {
            Console.Error.WriteLine($"[Debug] {data}");
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        /// <summary>
        /// Fixed to English here; Jotunn translates into the language the game has selected.
        /// </summary>
        private const string SelectedLanguage = "English";

        private readonly Dictionary<string, Dictionary<string, string>> _translations = [];

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (!_translations.TryGetValue(language, out Dictionary<string, string> table))
            {
                table = [];
                _translations[language] = table;
            }
            foreach (KeyValuePair<string, string> pair in translations)
                table[pair.Key] = pair.Value;
        }

        public string TryTranslate(string word)
        {
            if (word.StartsWith('$')
                && _translations.TryGetValue(SelectedLanguage, out Dictionary<string, string> table)
                && table.TryGetValue(word.Substring(1), out string translation))
                return translation;
            return word;
        }
    }
}

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization()
        {
            return _localization;
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        ClientMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility(CompatibilityLevel enforceModOnClients, VersionStrictness enforceVersions)
        : Attribute
    {
    }
}

// Read by BepInEx's configuration manager and by Jotunn, which syncs admin-only entries from the server.
public class ConfigurationManagerAttributes
{
    public bool IsAdminOnly;
}
