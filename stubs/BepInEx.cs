// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class, and the
// loader's start, which finds each plug-in class in an assembly and adds it to a GameObject.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour { }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Adds every class of the assembly marked [BepInPlugin] to one new GameObject, which runs their Awake.</summary>
        public static GameObject Start(Assembly plugins)
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in plugins.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
            return manager;
        }
    }
}
