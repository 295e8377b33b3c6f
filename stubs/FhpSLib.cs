// Stand-in for the FhpSLib modding library: only the members that the plug-in calls, written
// from those calls. It is not the library.
using System.Collections.Generic;
using DM;
using Landfall.TABS;
using UnityEngine;

namespace FhpSLib
{
    /// <summary>The game database's own lookups.</summary>
    public static class HelpLibrary
    {
        public static LandfallContentDatabase landfallContentDatabase => ContentDatabase.Instance().LandfallContentDatabase;
        public static Dictionary<DatabaseID, GameObject> m_weapons { get => landfallContentDatabase.m_weapons; set => landfallContentDatabase.m_weapons = value; }
        public static Dictionary<DatabaseID, GameObject> m_projectiles { get => landfallContentDatabase.m_projectiles; set => landfallContentDatabase.m_projectiles = value; }
        public static Dictionary<DatabaseID, GameObject> m_characterProps { get => landfallContentDatabase.m_characterProps; set => landfallContentDatabase.m_characterProps = value; }
        public static Dictionary<DatabaseID, GameObject> m_combatMoves { get => landfallContentDatabase.m_combatMoves; set => landfallContentDatabase.m_combatMoves = value; }
        public static Dictionary<DatabaseID, GameObject> m_unitBases { get => landfallContentDatabase.m_unitBases; set => landfallContentDatabase.m_unitBases = value; }
        public static Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints { get => landfallContentDatabase.m_unitBlueprints; set => landfallContentDatabase.m_unitBlueprints = value; }
        public static Dictionary<DatabaseID, Faction> m_factions { get => landfallContentDatabase.m_factions; set => landfallContentDatabase.m_factions = value; }
    }
}

namespace FhpSLib.BundleModCore
{
    /// <summary>A mod's asset bundles, kept by name.</summary>
    public class SLMABundleMod
    {
        readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
        public string Name, Version;
        public static SLMABundleMod CreatSLMABundleMod(string name, string version) => new SLMABundleMod { Name = name, Version = version };
        public void AddAssetBundle(string name, AssetBundle bundle) => bundles[name] = bundle;
        public AssetBundle GetAssetBundle(string name) => bundles.TryGetValue(name, out var bundle) ? bundle : null;
    }
}
