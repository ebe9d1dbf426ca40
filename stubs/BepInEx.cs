// BepInEx (plain stand-in for the mod loader): the plug-in attributes, its base class and its settings.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, string MinimumVersion) : Attribute
    {
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Entries live only in memory here; BepInEx's ConfigFile is backed by a .cfg file and loads a
    /// saved value when an entry is bound.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = [];

        public ConfigEntry<T> Bind<T>(
            string section,
            string key,
            T defaultValue,
            ConfigDescription configDescription = null
        )
        {
            if (!_entries.TryGetValue((section, key), out object entry))
            {
                entry = new ConfigEntry<T>(defaultValue, configDescription);
                _entries[(section, key)] = entry;
            }
            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>(T defaultValue, ConfigDescription description)
    {
        private T _value = defaultValue;

        public ConfigDescription Description { get; } = description;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ConfigDescription(string description, object acceptableValues, params object[] tags)
    {
        public object[] Tags { get; } = tags;
    }
}
