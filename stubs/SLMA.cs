// Stand-in for the SLMA modding library: only the members that the plug-in calls, written from
// those calls. It is not the library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DM;
using Landfall.TABS;
using UnityEngine;

/// <summary>The game's content by kind and object name.</summary>
public class SLMALoader
{
    static SLMALoader instance;
    public static Dictionary<string, Dictionary<string, UnityEngine.Object>> SDic = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();

    // Fills SDic from the game's database.
    public static SLMALoader GetInstance()
    {
        var db = ContentDatabase.Instance().LandfallContentDatabase;
        SDic["blueprints"] = ByName(db.m_unitBlueprints.Values);
        SDic["factions"] = ByName(db.m_factions.Values);
        SDic["bases"] = ByName(db.m_unitBases.Values);
        SDic["weapons"] = ByName(db.m_weapons.Values);
        SDic["moves"] = ByName(db.m_combatMoves.Values);
        return instance ??= new SLMALoader();
    }
    static Dictionary<string, UnityEngine.Object> ByName(IEnumerable<UnityEngine.Object> objects) => objects.ToDictionary(o => o.name, o => o);
}

/// <summary>Hooks that a mod adds, for the library to call on what it edits and spawns.</summary>
public static class GOSLMA
{
    public static List<Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>> EditWeapons = new List<Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>>();
    public static List<Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>> EditClothes = new List<Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>>();
    public static List<Action<GameObject, int, Unit, LandfallContentDatabase>> EditCombatMoves = new List<Action<GameObject, int, Unit, LandfallContentDatabase>>();
    public static List<Action<Unit, LandfallContentDatabase>> CodeAfterSpawn = new List<Action<Unit, LandfallContentDatabase>>();
    public static List<Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>> EditProjectiles = new List<Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>>();
}

namespace SLMA
{
    public static class SLMATool
    {
        /// <summary>A copy of template, or a blank blueprint, named, with the icon, and added to the faction if one is given.</summary>
        public static UnitBlueprint CreateUnit(string name, UnitBlueprint template, Faction faction, Sprite icon)
        {
            var blueprint = template ? UnityEngine.Object.Instantiate(template) : ScriptableObject.CreateInstance<UnitBlueprint>();
            blueprint.name = name;
            blueprint.Entity.Name = name;
            blueprint.Entity.GUID = DatabaseID.NewID();
            blueprint.Entity.SpriteIcon = icon;
            if (faction) faction.Units = faction.Units.Append(blueprint).ToArray();
            return blueprint;
        }
    }

    public static class s
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T AddCopiedComponent<T>(GameObject target, T source) where T : Component => target.AddComponent<T>().DeepCopyOf(source);

        /// <summary>Copies every field of T's own kind (not the engine's) from source to target.</summary>
        public static T DeepCopyOf<T>(this Component target, T source) where T : Component
        {
            for (var type = typeof(T); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                    field.SetValue(target, field.GetValue(source));
            return (T)target;
        }

        public static void SetField<T>(this T target, string name, object value) => typeof(T).GetField(name, Fields).SetValue(target, value);
    }
}

namespace SLMA.UPool
{
    public static class MyPool
    {
        static GameObject pooler;
        /// <summary>The hidden object that holds the pooled copies.</summary>
        public static GameObject Pooler => pooler ? pooler : pooler = new GameObject("SLMA Pool") { hideFlags = HideFlags.DontSave };

        /// <summary>
        /// A copy of original under the pool, named, with the flags; its entity, if it has one, takes
        /// the name and icon, and with newID a new GUID (id, unless 0). Pooled objects stay active
        /// in this stand-in, whatever keepActive says.
        /// </summary>
        public static GameObject AddObject(string name, GameObject original, bool newID, HideFlags hideFlags, Sprite icon, int id, bool keepActive)
        {
            var copy = UnityEngine.Object.Instantiate(original, Pooler.transform);
            copy.name = name;
            copy.hideFlags = hideFlags;
            var entity = copy.GetComponentInChildren<IDatabaseEntity>()?.Entity;
            if (entity != null)
            {
                entity.Name = name;
                entity.SpriteIcon = icon;
                if (newID) entity.GUID = id == 0 ? DatabaseID.NewID() : new DatabaseID(id);
            }
            return copy;
        }
    }
}
