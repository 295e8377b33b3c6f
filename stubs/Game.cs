// Stand-in for the host game. It is not the game: it holds the game's types that the plug-in
// names, plainly, and HostGame.Build, the host-side call that builds the game's world: its
// database with the game's own content that the plug-in names, its services, and the unit
// creator scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DM;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// Namespaces that the plug-in's files import and call nothing from; a namespace exists for
// another assembly only while it holds a type.
namespace Landfall.TABS.AI.Components { class Namespace { } }
namespace Landfall.TABS.GameState { class Namespace { } }
namespace Landfall.TABS.Health { class Namespace { } }
namespace Landfall.TABS.Services { class Namespace { } }
namespace Landfall.TABS.Spawning { class Namespace { } }
namespace Landfall.Modding { class Namespace { } }
namespace UPM { class Namespace { } }

namespace DM
{
    public class ContentDatabase
    {
        static ContentDatabase instance;
        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();
        public AssetLoader AssetLoader { get; } = new AssetLoader();
        public static ContentDatabase Instance() => instance;
        internal static void Reset() => instance = new ContentDatabase();
    }

    public class LandfallContentDatabase
    {
        internal Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>(),
            m_weapons = new Dictionary<DatabaseID, GameObject>(), m_projectiles = new Dictionary<DatabaseID, GameObject>(),
            m_characterProps = new Dictionary<DatabaseID, GameObject>(), m_combatMoves = new Dictionary<DatabaseID, GameObject>();
        internal Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        internal Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
        Dictionary<DatabaseID, VoiceBundle> m_voiceBundles = new Dictionary<DatabaseID, VoiceBundle>();
    }

    public class AssetLoader
    {
        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new Dictionary<DatabaseID, UnityEngine.Object>();
    }

    public class ServiceLocator : MonoBehaviour
    {
        internal readonly List<object> services = new List<object>();
        public static T GetService<T>() where T : class
        {
            var locator = FindObjectOfType<ServiceLocator>();
            return locator ? locator.services.OfType<T>().FirstOrDefault() : null;
        }
    }

    public interface ISaveLoaderService { }
}

namespace Landfall.TABS
{
    public enum Team { Red, Blue }

    public readonly record struct DatabaseID(int Value)
    {
        static int last;
        public static DatabaseID NewID() => new DatabaseID(Interlocked.Increment(ref last));
    }

    public class DatabaseEntity
    {
        public DatabaseID GUID = DatabaseID.NewID();
        public string Name, UnlockKey;
        public Sprite SpriteIcon;
        public DatabaseEntity(string name) => Name = name;
        public void SetUnlockKey(string key) => UnlockKey = key;
    }

    // Each entity is named after its object when first asked for.
    public interface IDatabaseEntity
    {
        DatabaseEntity Entity { get; }
    }

    public class Unit : MonoBehaviour, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
        public DataHandler data;
        public Team Team;
    }

    public class CharacterItem : MonoBehaviour, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
        public enum UnitBaseRestrictions { None }
    }
    public class WeaponItem : CharacterItem { }
    public class PropItem : CharacterItem { }
    public class SpecialAbility : CharacterItem { }
    public class PropItemData { }

    public class ProjectileEntity : MonoBehaviour, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
    }
    public class ProjectileHit : MonoBehaviour { }

    public class TeamColor : MonoBehaviour
    {
        public Material redMaterial, blueMaterial;
        public int materialID;
    }

    public class EyeSpawner : MonoBehaviour
    {
        public GameObject eyeObject;
    }

    public class UnitEffectBase : MonoBehaviour
    {
        public int effectCount, pingCount;
        /// <summary>The effect of the same kind that the target already has, else null.</summary>
        public static UnitEffectBase AddEffectToTarget(GameObject target, UnitEffectBase effect) => (UnitEffectBase)target.GetComponentInChildren(effect.GetType());
        public void DoEffect() => effectCount++;
        public void Ping() => pingCount++;
    }

    public class DodgeMove : MonoBehaviour { }

    public class ConditionalEvent : MonoBehaviour
    {
        public ConditionalEventInstance[] events = new ConditionalEventInstance[0];
    }
    public class ConditionalEventInstance
    {
        public EventCondition[] conditions = new EventCondition[0];
        public UnityEvent turnOnEvent = new UnityEvent(), continuousEvent = new UnityEvent();
    }
    public class EventCondition
    {
        public enum ConditionType { Distance, Health }
        public enum ValueType { Above, Below }
        public ConditionType conditionType;
        public ValueType valueType;
        public float value;
    }

    public class UnitBlueprint : ScriptableObject, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
        public GameObject UnitBase, RightWeapon, LeftWeapon;
        public GameObject[] m_props = new GameObject[0], objectsToSpawnAsChildren = new GameObject[0];
        public float health = 100, massMultiplier = 1, sizeMultiplier = 1, movementSpeedMuiltiplier = 1;
        public uint forceCost;
        public VocalPathData VocalPathData = new VocalPathData();
        public VoiceBundle voiceBundle;
        string deathRef, vocalRef;
        // The game's own checks of a blueprint; the stand-in has none to make.
        public void Validate() { }
        public int GetUnitCost(bool includeParts) => (int)forceCost;
    }
    public class VocalPathData
    {
        public string Category, Effect;
        public float EffectPitch, EffectVolume;
    }

    public class Faction : ScriptableObject, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
        public UnitBlueprint[] Units = new UnitBlueprint[0];
    }

    public class VoiceBundle : ScriptableObject, IDatabaseEntity
    {
        DatabaseEntity entity;
        public DatabaseEntity Entity => entity ??= new DatabaseEntity(name);
    }

    public class SoundPlayer
    {
        public SoundBank soundBank;
    }
    public class SoundBank : ScriptableObject
    {
        public SoundBankCategory[] Categories = new SoundBankCategory[0];
    }
    public class SoundBankCategory { }

    public static class Localizer
    {
        public enum Language { EN, CN, JP, DE, FR, RU, ES, IT }
        static Dictionary<Language, Dictionary<string, string>> m_localization;
        static Localizer() => Reset();
        internal static void Reset() => m_localization = Enum.GetValues<Language>().ToDictionary(l => l, l => new Dictionary<string, string>());
        public static string GetText(string key, Language language = Language.EN) => m_localization[language].TryGetValue(key, out var text) ? text : key;
    }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { Unit }

    public class CustomContentLoaderModIO
    {
        public readonly List<WorkshopContentType> refreshed = new List<WorkshopContentType>();
        public void QuickRefresh(WorkshopContentType type, Action onDone)
        {
            refreshed.Add(type);
            onDone?.Invoke();
        }
    }
}

namespace Landfall.TABS.UnitEditor
{
    public class UnitEditorManager : MonoBehaviour
    {
        public UnitBaseWrapper[] UnitBases = new UnitBaseWrapper[0];
        public class UnitBaseWrapper
        {
            public string BaseDisplayName;
            public Sprite BaseIcon;
            public UnitBlueprint UnitBaseBlueprint;
            public CharacterItem.UnitBaseRestrictions UnitBaseRestriction;
        }
    }
}

public abstract class Move : MonoBehaviour
{
    public abstract void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData);
}

public class DataHandler : MonoBehaviour
{
    public Rigidbody mainRig, hip;
}

public class Weapon : MonoBehaviour { }
public class MeleeWeapon : Weapon
{
    public bool isSwinging;
}
public class RangeWeapon : Weapon
{
    public GameObject ObjectToSpawn;
    public DataHandler connectedData;
    public string SoundRef;
    /// <summary>Spawns ObjectToSpawn at the shoot position, facing along direction, with the owner's team.</summary>
    public void Attack(Vector3 position, Rigidbody target, Vector3 direction, bool isSecondary)
    {
        var shoot = GetComponentInChildren<ShootPosition>();
        var spawned = Instantiate(ObjectToSpawn, shoot ? shoot.transform.position : position, Quaternion.LookRotation(direction), null);
        TeamHolder.AddTeamHolder(spawned, connectedData.gameObject);
    }
}
public class WeaponHandler : MonoBehaviour
{
    public Weapon rightWeapon;
}
public class ShootPosition : MonoBehaviour { }

public class CollisionWeapon : MonoBehaviour
{
    public UnityEvent dealDamageEvent = new UnityEvent();
    public float damage;
}
public abstract class CollisionWeaponEffect : MonoBehaviour
{
    public abstract void DoEffect(Transform hitTransform, Collision hit);
}

public class CollisionEvent : MonoBehaviour
{
    public UnityEvent collisionEvent = new UnityEvent();
    // Called by physics.
    public void OnCollisionEnter(Collision collision) => collisionEvent.Invoke();
}

public class TeamHolder : MonoBehaviour
{
    public Team team;
    /// <summary>Gives target the team of the unit that source belongs to.</summary>
    public static void AddTeamHolder(GameObject target, GameObject source) => target.AddComponent<TeamHolder>().team = source.GetComponentInParent<Unit>().Team;
}

public class Explosion : MonoBehaviour
{
    public bool exploded;
    public void Explode() => exploded = true;
}

public class CountEvent : MonoBehaviour
{
    public float count;
    public UnityEvent countEvent = new UnityEvent();
    float counted = -1;
    public void StartCounting() => counted = 0;
    void Update()
    {
        if (counted < 0 || (counted += Time.deltaTime) < count) return;
        counted = -1;
        countEvent.Invoke();
    }
}

public class GooglyEye : MonoBehaviour { }

/// <summary>Host side: builds the game's world anew.</summary>
public static class HostGame
{
    class SaveLoader : ISaveLoaderService { }

    public static void Build()
    {
        Engine.Reset();
        Localizer.Reset();
        ContentDatabase.Reset();
        var db = ContentDatabase.Instance().LandfallContentDatabase;
        var standard = new Shader { name = "Standard" };

        var humanoid = AssetBundle.NewPrefab("Humanoid", typeof(Unit), typeof(TeamColor), typeof(EyeSpawner));
        var color = humanoid.GetComponent<TeamColor>();
        color.redMaterial = new Material(standard) { name = "Team Red" };
        color.blueMaterial = new Material(standard) { name = "Team Blue" };
        color.materialID = 1;
        humanoid.GetComponent<EyeSpawner>().eyeObject = AssetBundle.NewPrefab("Eye");
        db.m_unitBases[humanoid.GetComponent<Unit>().Entity.GUID] = humanoid;
        var rock = AssetBundle.NewPrefab("CatapultRock", typeof(WeaponItem), typeof(RangeWeapon));
        rock.GetComponent<RangeWeapon>().SoundRef = "Catapult Launch";
        db.m_weapons[rock.GetComponent<WeaponItem>().Entity.GUID] = rock;
        var jump = AssetBundle.NewPrefab("Halfling_Jump", typeof(SpecialAbility), typeof(DodgeMove), typeof(ConditionalEvent));
        jump.GetComponent<ConditionalEvent>().events = new[] { new ConditionalEventInstance() };
        db.m_combatMoves[jump.GetComponent<SpecialAbility>().Entity.GUID] = jump;

        UnitBlueprint Blueprint(string name, uint cost)
        {
            var blueprint = ScriptableObject.CreateInstance<UnitBlueprint>();
            blueprint.name = name;
            blueprint.UnitBase = humanoid;
            blueprint.forceCost = cost;
            db.m_unitBlueprints[blueprint.Entity.GUID] = blueprint;
            return blueprint;
        }
        var secret = ScriptableObject.CreateInstance<Faction>();
        secret.name = "Secret";
        secret.Units = new[] { Blueprint("UNIT_SECRET_ICEGIANT", 4000) };
        db.m_factions[secret.Entity.GUID] = secret;
        var wobbler = Blueprint("CustomWobbler", 0);

        var services = new GameObject("ServiceLocator").AddComponent<ServiceLocator>().services;
        services.Add(new SaveLoader());
        services.Add(new SoundPlayer { soundBank = new SoundBank { Categories = new[] { new SoundBankCategory() } } });
        services.Add(new CustomContentLoaderModIO());

        SceneManager.content["UnitCreator_GamepadUI"] = () => new GameObject("UnitEditor").AddComponent<UnitEditorManager>().UnitBases = new[]
        {
            new UnitEditorManager.UnitBaseWrapper { BaseDisplayName = "Humanoid", UnitBaseBlueprint = wobbler, UnitBaseRestriction = CharacterItem.UnitBaseRestrictions.None },
        };
    }
}
