// Stand-in for the BepInEx loader and R2API: the plug-in base, its attributes, prefab cloning and language tokens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public readonly string DependencyGUID;

        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;
    }

    public class PluginInfo
    {
        public string Location;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }

        protected BaseUnityPlugin() => Info = new PluginInfo { Location = GetType().Assembly.Location };
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value;
    }
}

namespace R2API
{
    /// <summary>
    /// InstantiateClone ignores registerNetwork here. R2API registers the clone as a network prefab
    /// when it is true.
    /// </summary>
    public static class PrefabAPI
    {
        /// <summary>
        /// A copy that is a prefab: not in the scene, so it runs no lifecycle.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true) => (GameObject)Scene.Clone(g, false, nameToSet);
    }

    public static class LanguageAPI
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public static void Add(string key, string value) => tokens[key] = value;
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
}

namespace R2API.Networking
{
    public static class NetworkingAPI { }
}
