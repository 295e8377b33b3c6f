using System.Collections.Generic;
using System.Reflection;
using AlnoLio;
using BepInEx.Bootstrap;
using DM;
using Landfall.TABS;
using UnityEngine;
using Xunit;

// The engine stand-in's world is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the tests do as the host: a new world, the plug-in's start, units as the game spawns them.</summary>
static class Host
{
    public static void NewWorld()
    {
        HostGame.Build();
        UManager.mod = null;
        UManager.bases.Clear();
    }

    // As the host example does.
    public static void StartPlugin()
    {
        NewWorld();
        Chainloader.Start(typeof(UManager).Assembly);
        Assert.True(Engine.StepUntil(() => UManager.mod != null));
    }

    public static GameObject Bundled(string name) => UManager.mod.GetAssetBundle("Mod").LoadAsset<GameObject>(name);

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // Unit and DataHandler on the root, with a hip and a torso rig.
    public static Unit NewUnit(Team team)
    {
        var root = new GameObject("Unit");
        var unit = root.AddComponent<Unit>();
        unit.Team = team;
        unit.data = root.AddComponent<DataHandler>();
        unit.data.hip = Child(root, "Hip").AddComponent<Rigidbody>();
        unit.data.mainRig = Child(root, "Torso").AddComponent<Rigidbody>();
        return unit;
    }

    public static Dictionary<DatabaseID, Object> AssetTable() => (Dictionary<DatabaseID, Object>)typeof(AssetLoader)
        .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);

    public static Dictionary<DatabaseID, VoiceBundle> VoiceTable() => (Dictionary<DatabaseID, VoiceBundle>)typeof(LandfallContentDatabase)
        .GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ContentDatabase.Instance().LandfallContentDatabase);
}
