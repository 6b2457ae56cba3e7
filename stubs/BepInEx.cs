// Stand-in for the BepInEx plug-in loader (BepInEx, BepInEx.Logging), a host that can't be had
// here: the plug-in attribute, the plug-in base class and its console logger.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Named after the plug-in's [BepInPlugin] Name.</summary>
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info: " + SourceName + "] " + data);

        public void LogWarning(object data) => Console.WriteLine("[Warning: " + SourceName + "] " + data);
    }
}
