/*
 * Loads the mod's embedded asset bundle and splices its contents into the game's content tables,
 * then defines three custom units and their translations. Init is the entry point and drives the
 * order. It applies Harmony patches and opens the bundle. It registers every prefab, voice bundle
 * and sound category it finds. Then it builds the units in Units (Init2), sorts the Secret faction
 * by cost (Init3) and adds the localized strings (DoTrans). The static field mod is the shared
 * state. Init sets it, and every Units method reads the bundle through it, so nothing in Units may
 * run before Init. The rest of the class is helper extensions for materials, sprites, moves and
 * move conditions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM;
using FhpSLib;
using FhpSLib.BundleModCore;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.Health;
using Landfall.TABS.Spawning;
using Landfall.TABS.Workshop;
using Landfall.TABS.UnitEditor;
using System.Reflection;
using SLMA;
using UnityEngine;

namespace AlnoLio
{
    /// <summary>
    /// Static holder for the mod's shared state and helpers. The extension methods here apply to
    /// GameObject and ConditionalEventInstance wherever this namespace is imported.
    /// </summary>
    public static class UManager
    {
        public static string modname = "ChineseMythology";
        public static string modder = "SampleModder";
        /// <summary>
        /// Stays null until Init calls CreatSLMABundleMod. Every Units method dereferences it
        /// through mod.GetAssetBundle("Mod"), so calling those methods before Init throws a
        /// NullReferenceException.
        /// </summary>
        public static SLMABundleMod mod = null;
        /// <summary>
        /// Init appends one entry for each unit base prefab it registers from the bundle. Prefabs
        /// skipped by the duplicate-GUID guard are not added.
        /// </summary>
        public static List<Unit> bases = new List<Unit>();
        public static GameObject hiteffect = null;

        public static void EditBlueprint(Landfall.TABS.UnitBlueprint unit, LandfallContentDatabase db)
        {
        }
        public static void EditClothes(GameObject cloth, CharacterItem item, PropItemData data, Unit unit, int index, LandfallContentDatabase db)
        {
            
        }
        public static void EditProjectiles(GameObject proj, ProjectileHit projhit, Unit unit, LandfallContentDatabase db)
        {

        }
        public static void EditCombatMoves(GameObject move, int index, Unit unit, LandfallContentDatabase db)
        {

        }
        public static void CodeAfterSpawn(Unit unit, LandfallContentDatabase db)
        {
        }
        /// <summary>
        /// Everything runs inside the using block, so the resource stream is disposed only after
        /// all registration, unit creation, sorting and translation have finished. The db argument
        /// is passed only to Init2.
        /// </summary>
        public static void Init(LandfallContentDatabase db)
        {
            // PatchAll with no arguments applies the Harmony patch classes in this assembly. It
            // runs before any asset is loaded or registered below.
            new Harmony("CalbeTecUnits").PatchAll();
            // "calbetec" is the manifest resource name of the embedded bundle and must match the
            // build's resource name.
            using (Stream bundle = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("calbetec"))
            {
                // The bundle is read straight from the embedded resource stream. If no resource
                // has that name, the stream is null and loading fails before anything is
                // registered.
                AssetBundle ab = AssetBundle.LoadFromStream(bundle);
                mod = SLMABundleMod.CreatSLMABundleMod("CalbeTec", "1.0");
                // The key "Mod" is the name every Units method passes to GetAssetBundle. Renaming
                // it here requires the same change in each of those lookups.
                mod.AddAssetBundle("Mod", ab);
                // Each GameObject is tested against each component type independently. A prefab
                // carrying, for example, both a WeaponItem and a PropItem is registered in both
                // tables under the GUID read from each component.
                foreach (GameObject gameObject in ab.LoadAllAssets<GameObject>())
                {
                    Debug.Log(gameObject.name);
                    // The guard reads the GUID from the root's component and skips GUIDs already
                    // in the table, because Dictionary.Add throws ArgumentException on a duplicate
                    // key. GetComponentInChildren checks the object itself first, so the Add below
                    // uses the same root component.
                    if (gameObject.GetComponent<WeaponItem>() && !HelpLibrary.m_weapons.ContainsKey(gameObject.GetComponent<WeaponItem>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> weapons = HelpLibrary.m_weapons;
                        weapons.Add(gameObject.GetComponentInChildren<WeaponItem>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_weapons = weapons;
                        // Each asset is recorded twice under the same GUID: once in the
                        // HelpLibrary table and once in the AssetLoader's private
                        // m_nonStreamableAssets field. The field is reached by reflection on the
                        // instance held by ContentDatabase.Instance() and is written back after
                        // the Add. This Add has no guard of its own, so a GUID already present in
                        // the loader table but missing from the HelpLibrary table would throw
                        // here.
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<WeaponItem>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                    if (gameObject.GetComponent<ProjectileEntity>() && !HelpLibrary.m_projectiles.ContainsKey(gameObject.GetComponent<ProjectileEntity>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> projectiles = HelpLibrary.m_projectiles;
                        projectiles.Add(gameObject.GetComponentInChildren<ProjectileEntity>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_projectiles = projectiles;
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<ProjectileEntity>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                    if (gameObject.GetComponent<PropItem>() && !HelpLibrary.m_characterProps.ContainsKey(gameObject.GetComponent<PropItem>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> characterProps = HelpLibrary.m_characterProps;
                        characterProps.Add(gameObject.GetComponentInChildren<PropItem>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_characterProps = characterProps;
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<PropItem>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                    if (gameObject.GetComponent<SpecialAbility>() && !HelpLibrary.m_combatMoves.ContainsKey(gameObject.GetComponent<SpecialAbility>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> combatMoves = HelpLibrary.m_combatMoves;
                        combatMoves.Add(gameObject.GetComponentInChildren<SpecialAbility>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_combatMoves = combatMoves;
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<SpecialAbility>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                    // Unit base prefabs are patched before registration with parts borrowed from
                    // the game's "Humanoid" base in SLMALoader.SDic. That lookup must already hold
                    // a "bases" entry named "Humanoid", or the indexer throws
                    // KeyNotFoundException.
                    if (gameObject.GetComponent<Unit>() && !HelpLibrary.m_unitBases.ContainsKey(gameObject.GetComponent<Unit>().Entity.GUID))
                    {
                        // This test only skips the loop when there is no TeamColor. The loop then
                        // visits every TeamColor in the hierarchy, not just the first one.
                        if (gameObject.GetComponentInChildren<TeamColor>())
                        {
                            foreach (var color in gameObject.GetComponentsInChildren<TeamColor>())
                            {
                                // Only TeamColor components whose redMaterial is unset are filled
                                // in. Components that already carry a red material keep all their
                                // settings.
                                if (color.redMaterial == null)
                                {
                                    // materialID is saved before DeepCopyOf and restored after it.
                                    // This keeps the material slot the prefab's own TeamColor
                                    // targets, while the other settings come from the Humanoid
                                    // base's TeamColor.
                                    int i = color.materialID;
                                    color.DeepCopyOf<TeamColor>(((GameObject)SLMALoader.SDic["bases"]["Humanoid"]).GetComponentInChildren<TeamColor>());
                                    color.materialID = i;
                                }
                            }
                        }
                        // A prefab with an EyeSpawner gets the Humanoid base's eyeObject. Only the
                        // first EyeSpawner found is changed.
                        if (gameObject.GetComponentInChildren<EyeSpawner>()) gameObject.GetComponentInChildren<EyeSpawner>().eyeObject = ((GameObject)SLMALoader.SDic["bases"]["Humanoid"]).GetComponentInChildren<EyeSpawner>().eyeObject;
                        Dictionary<DatabaseID, UnityEngine.GameObject> unitBases = HelpLibrary.m_unitBases;
                        bases.Add(gameObject.GetComponentInChildren<Unit>());
                        unitBases.Add(gameObject.GetComponentInChildren<Unit>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_unitBases = unitBases;
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<Unit>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                    if (gameObject.GetComponent<SpecialAbility>() && !HelpLibrary.m_combatMoves.ContainsKey(gameObject.GetComponent<SpecialAbility>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> combatMoves = HelpLibrary.m_combatMoves;
                        combatMoves.Add(gameObject.GetComponentInChildren<SpecialAbility>().Entity.GUID, gameObject.gameObject);
                        HelpLibrary.m_combatMoves = combatMoves;
                        Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                        m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<SpecialAbility>().Entity.GUID, gameObject.gameObject);
                        typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    }
                }
                // Each material is rebound to the shader the running game returns for the same
                // shader name. When Shader.Find finds nothing, the material keeps the shader it
                // was loaded with.
                foreach (var mat in ab.LoadAllAssets<UnityEngine.Material>())
                {
                    if (UnityEngine.Shader.Find(mat.shader.name)) mat.shader = UnityEngine.Shader.Find(mat.shader.name);
                }
                // A SoundBank's Categories is an array, so it is copied into a list, extended and
                // assigned back. Every category of every bundled bank is appended to the single
                // SoundPlayer bank, with no check for categories already present.
                foreach (SoundBank bank in ab.LoadAllAssets<SoundBank>())
                {
                    SoundBank soundbank = ServiceLocator.GetService<SoundPlayer>().soundBank;
                    List<SoundBankCategory> cats = soundbank.Categories.ToList();
                    foreach (SoundBankCategory cat in bank.Categories) cats.Add(cat);
                    soundbank.Categories = cats.ToArray();
                }
                // The loader table is fetched once here and shared by the voice loop. It is
                // written back after the loop ends.
                Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets2 = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                // Voice bundles live in a private field of LandfallContentDatabase and are reached
                // by reflection like the asset table. The guard skips a voice GUID that is already
                // present, so neither Add throws on it.
                Dictionary<DatabaseID, VoiceBundle> m_voicebundles = (Dictionary<DatabaseID, VoiceBundle>)typeof(LandfallContentDatabase).GetField("m_voiceBundles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(HelpLibrary.landfallContentDatabase);
                foreach (VoiceBundle voiceBundle in ab.LoadAllAssets<VoiceBundle>())
                {
                    if (!m_voicebundles.ContainsKey(voiceBundle.Entity.GUID))
                    {
                        m_voicebundles.Add(voiceBundle.Entity.GUID, voiceBundle);
                        m_nonStreamableAssets2.Add(voiceBundle.Entity.GUID, voiceBundle);
                    }
                }
                // Both private tables are written back through reflection after all voice bundles
                // have been added.
                typeof(LandfallContentDatabase).GetField("m_voiceBundles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(HelpLibrary.landfallContentDatabase, m_voicebundles);
                typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets2);
                // This refresh runs after all bundle content is registered and before any unit
                // blueprint is created in Init2.
                ServiceLocator.GetService<Landfall.TABS.Workshop.CustomContentLoaderModIO>().QuickRefresh(Landfall.TABS.Workshop.WorkshopContentType.Unit, null);
                // A new scene object named "MapsCore" carries the ScenesManager component.
                // HideFlags.DontSave keeps it out of saved scenes.
                GameObject mapsCore = new GameObject();
                mapsCore.name = "MapsCore";
                mapsCore.hideFlags = HideFlags.DontSave;
                mapsCore.AddComponent<ScenesManager>();
                // The order matters. Init2 reads mod and the registered "Mod" bundle. Init3 sorts
                // the Secret faction only after Init2 has added the new units to it. DoTrans adds
                // the localized strings for names used by those units.
                Init2(db);
                Init3();
                DoTrans();

            }
        }
        public static void EditWeapons(GameObject weapon, Team team, Unit unit, MeleeWeapon melee, RangeWeapon range, LandfallContentDatabase db)
        {
        }
        /// <summary>
        /// Builds a transparent Standard material in Fade mode (_Mode 3, alpha blending, transparent
        /// queue). The alpha of color sets the opacity.
        /// </summary>
        public static void TryChangeColorbyindex(this GameObject gameObject, Color color, int index)
        {
            // A new material is created on every call, even when no renderer has a slot at index
            // and nothing is replaced.
            Material material = new Material(Shader.Find("Standard"));
            material.SetColor("_Color", color);
            material.SetFloat("_Mode", 3f);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.EnableKeyword("_ALPHABLEND_ON");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            // Only the first TeamColor found is destroyed. Destroy takes effect at the end of the
            // frame, so that component can still run until then.
            if (gameObject.GetComponentInChildren<TeamColor>()) GameObject.Destroy(gameObject.GetComponentInChildren<TeamColor>());
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
            {
                // Renderers are visited in GetComponentsInChildren order. Example: with index 1, a
                // first renderer holding one material is skipped, and a second renderer holding
                // two materials has its slot 1 replaced.
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    // Only the slot at index, on the first renderer that has it, is replaced. The
                    // return ends the whole method, so later renderers keep their materials.
                    if (i == index)
                    {
                        // Renderer.materials returns a copy of the array. The change only reaches
                        // the renderer when the edited array is assigned back.
                        Material[] materials = renderer.materials;
                        materials[i] = material;
                        renderer.materials = materials;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a sprite from an embedded image resource, with its pivot at the centre. The name
        /// must match a manifest resource name in this assembly. Otherwise the stream is null and
        /// reading stream.Length throws.
        /// </summary>
        public static Sprite GetSprite(string name)
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                // The 4x4 size is only a starting value. LoadImage resizes the texture to the
                // decoded image, and the sprite rect then uses the real width and height.
                Texture2D texture = new Texture2D(4, 4);
                byte[] array = new byte[stream.Length];
                stream.Read(array, 0, (int)stream.Length);
                texture.LoadImage(array);
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        /// <summary>
        /// Destroys every component of type T in the object and its children. Unity's Destroy is
        /// deferred, so the components still exist until the end of the current frame.
        /// </summary>
        public static void DestoryAll<T>(this GameObject game) where T : UnityEngine.Object
        {
            // Nothing happens when no T exists in the hierarchy.
            if (game.GetComponentInChildren<T>())
            {
                foreach (var move in game.GetComponentsInChildren<T>())
                {
                    GameObject.Destroy(move);
                }
            }
        }
        /// <summary>
        /// Creates a new move object in UPool from the game's "Halfling_Jump" move, under the given
        /// name and id. The move is then emptied of its jump behaviour so callers can add their
        /// own. The "moves" lookup must contain "Halfling_Jump".
        /// </summary>
        public static GameObject CreateNewMove(string name, int id = 0)
        {
            var game = UPool.MyPool.AddObject(name, SLMALoader.SDic["moves"]["Halfling_Jump"] as GameObject, true, UnityEngine.HideFlags.DontSave, null, id, false);
            // Because Destroy is deferred, the DodgeMove components are still present in the
            // returned object during the frame this method runs.
            DestoryAll<DodgeMove>(game);
            // This assumes the clone has a ConditionalEvent whose events array holds at least one
            // entry. RemoveAllListeners clears only listeners added at runtime; listeners
            // serialized in the inspector remain.
            game.GetComponentInChildren<ConditionalEvent>().events[0].turnOnEvent.RemoveAllListeners();
            game.GetComponentInChildren<ConditionalEvent>().events[0].continuousEvent.RemoveAllListeners();
            return game;
        }
        /// <summary>
        /// Updates every condition whose type matches, setting its value type and value. A new
        /// condition is appended only when none match. Example: conditions [Distance,
        /// HealthPercent] with type Distance updates the first entry in place. A type not in the
        /// array grows it to three entries.
        /// </summary>
        public static void SetMoveConditionalValue(this ConditionalEventInstance gameObject, EventCondition.ConditionType type, EventCondition.ValueType valuet, float value)
        {
            bool ok = false;
            foreach (var condition in gameObject.conditions) 
            {
                if (condition.conditionType == type)
                {
                    condition.valueType = valuet;
                    condition.value = value;
                    ok = true;
                }
            }
            // The conditions array is fixed-size, so it is rebuilt through a list to add the new
            // entry.
            if (!ok)
            {
                List<EventCondition> cons = gameObject.conditions.ToList();
                cons.Add(new EventCondition() { conditionType = type, valueType = valuet, value = value });
                gameObject.conditions = cons.ToArray();
            }
        }
        /// <summary>
        /// Registers the bundle stored under name in the given mod. It returns false if no such
        /// bundle exists, and true otherwise. GameObjects with an IDatabaseEntity go to the table
        /// matching their component type. Then every UnitBlueprint and Faction in the bundle goes
        /// to its own table. In every case the same GUID is also added to the AssetLoader's private
        /// non-streamable table.
        /// </summary>
        public static bool LoadAssetBundle(SLMABundleMod mod, string name)
        {
            AssetBundle bundle = mod.GetAssetBundle(name);
            if (!bundle) return false;
            foreach (GameObject gameObject in bundle.LoadAllAssets<GameObject>())
            {
                if (gameObject.GetComponentInChildren<IDatabaseEntity>() != null)
                {
                    IDatabaseEntity component = gameObject.GetComponentInChildren<IDatabaseEntity>();
                    // An entity of a type not listed below is added to this fresh local
                    // dictionary, which is then discarded. It still reaches the loader table,
                    // though.
                    Dictionary<DatabaseID, GameObject> lookup = new Dictionary<DatabaseID, GameObject>();
                    // The first matching type wins. An entity matching none of the listed types
                    // leaves lookup as the fresh dictionary above.
                    if (component is WeaponItem) lookup = HelpLibrary.m_weapons;
                    else if (component is SpecialAbility) lookup = HelpLibrary.m_combatMoves;
                    else if (component is PropItem) lookup = HelpLibrary.m_characterProps;
                    else if (component is Unit) lookup = HelpLibrary.m_unitBases;
                    else if (component is ProjectileEntity) lookup = HelpLibrary.m_projectiles;
                    Debug.Log("[FhpSlib]Load:" + gameObject.GetComponentInChildren<IDatabaseEntity>().Entity.Name);
                    // No ContainsKey guard is used here, unlike in Init. A GUID already present,
                    // including one Init registered from the same bundle, makes Dictionary.Add
                    // throw and stops the rest of the load.
                    lookup.Add(gameObject.GetComponentInChildren<IDatabaseEntity>().Entity.GUID, gameObject.gameObject);
                    Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                    m_nonStreamableAssets.Add(gameObject.GetComponentInChildren<IDatabaseEntity>().Entity.GUID, gameObject.gameObject);
                    typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                    if (component is WeaponItem) HelpLibrary.m_weapons = lookup;
                    else if (component is SpecialAbility) HelpLibrary.m_combatMoves = lookup;
                    else if (component is PropItem) HelpLibrary.m_characterProps = lookup;
                    else if (component is Unit) HelpLibrary.m_unitBases = lookup;
                    else if (component is ProjectileEntity) HelpLibrary.m_projectiles = lookup;
                }
            }
            // Blueprints are added to HelpLibrary.m_unitBlueprints and the loader table under the
            // blueprint's GUID. A duplicate GUID throws, as above.
            foreach (UnitBlueprint unit in bundle.LoadAllAssets<UnitBlueprint>())
            {
                Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                Dictionary<DatabaseID, UnitBlueprint> m_charactersBlueprints = HelpLibrary.m_unitBlueprints;
                m_charactersBlueprints.Add(unit.Entity.GUID, unit);
                m_nonStreamableAssets.Add(unit.Entity.GUID, unit);
                typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                HelpLibrary.m_unitBlueprints = m_charactersBlueprints;
            }
            // Factions follow the same two-table pattern. Any asset registered earlier in this
            // call stays registered if a later Add throws.
            foreach (Faction faction in bundle.LoadAllAssets<Faction>())
            {
                Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);
                Dictionary<DatabaseID, Faction> factions = HelpLibrary.m_factions;
                factions.Add(faction.Entity.GUID, faction);
                m_nonStreamableAssets.Add(faction.Entity.GUID, faction);
                typeof(AssetLoader).GetField("m_nonStreamableAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ContentDatabase.Instance().AssetLoader, m_nonStreamableAssets);
                HelpLibrary.m_factions = factions;
            }
            return true;
        }

        /// <summary>
        /// Creates the three custom units in a fixed order. Each one reads mod and the "Mod"
        /// bundle, so Init must already have set them.
        /// </summary>
        public static void Init2(LandfallContentDatabase db)
        {
            Units.FireGiant(db);
            Units.Gladiator(db);
            Units.Dwarves(db);
        }
        /// <summary>
        /// Rewrites the Secret faction's unit array in ascending order of GetUnitCost(true). The
        /// "Secret" entry in the "factions" lookup must exist.
        /// </summary>
        public static void Init3()
        {
            List<UnitBlueprint> units = new List<UnitBlueprint>();
            foreach (var blueprint in ((Faction)SLMALoader.SDic["factions"]["Secret"]).Units)
            {
                units.Add(blueprint);
            }
            // List.Sort is not stable, so units with equal cost may swap places. Example: if the
            // three units added by Init2 cost 10000, 500 and 1500, they come out as 500, 1500,
            // 10000, interleaved with the faction's other units by cost.
            units.Sort(delegate (UnitBlueprint unit1, UnitBlueprint unit2)
            {
                return unit1.GetUnitCost(true).CompareTo(unit2.GetUnitCost(true));
            });
            ((Faction)SLMALoader.SDic["factions"]["Secret"]).Units = units.ToArray();
        }
        /// <summary>
        /// Adds one localization key to all eight languages at once. trans holds the eight
        /// translations separated by "#", in the order given by LanguageIds.
        /// </summary>
        public static void AddTransl(string key, string trans)
        {
            // The index of each "#" segment picks its language. Segment 0 goes to CN, segment 1 to
            // EN, and so on through segment 7 for IT.
            Dictionary<int, Localizer.Language> LanguageIds = new Dictionary<int, Localizer.Language>
        {
            { 0, Localizer.Language.CN },
            { 1, Localizer.Language.EN },
            { 2, Localizer.Language.JP },
            { 3, Localizer.Language.DE },
            { 4, Localizer.Language.FR },
            { 5, Localizer.Language.RU },
            { 6, Localizer.Language.ES },
            { 7, Localizer.Language.IT }
        };
            // m_localization is a private static field of Localizer, so it is read with a null
            // target. Each language must already have its own dictionary in it, or the indexer
            // below throws.
            Dictionary<Localizer.Language, Dictionary<string, string>> m_localization = (Dictionary<Localizer.Language, Dictionary<string, string>>)typeof(Localizer).GetField("m_localization", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // RemoveEmptyEntries drops empty segments, which shifts the later translations to the
            // wrong language. Example: "a#b##d" yields only three parts. Fewer than eight parts
            // makes str[i] throw IndexOutOfRangeException partway through, after some languages
            // have already received the key.
            string[] str = trans.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < LanguageIds.Count; i++)
            {
                // Dictionary.Add throws if a language already holds the key. Calling AddTransl
                // twice with the same key, or running DoTrans twice, fails.
                m_localization[LanguageIds[i]].Add(key, str[i]);
            }
            typeof(Localizer).GetField("m_localization", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(typeof(Localizer), m_localization);
        }
        /// <summary>
        /// Each call passes a key equal to the first "#" segment of its translation string. Several
        /// of these keys are the same strings passed to SLMATool.CreateUnit or loaded as weapon and
        /// base assets in Units. The lines run one after another, so one failing key stops every
        /// later one.
        /// </summary>
        public static void DoTrans()
        {
            AddTransl("重装矮人", "重装矮人#Heavy Dwarf#ヘビー・ドワーフ#Schwere Zwerg#Nain lourd#Тяжелый гном#Anão Pesado#Nano pesante");
            AddTransl("角斗士", "角斗士#Gladiator#グラディエーター#Gladiator#Gladiateur#Гладиатор#Gladiador#Gladiaore");
            AddTransl("熔岩巨人", "熔岩巨人#Lava Giant#溶岩巨人#Lavagigant#Géant de lave#Лавовый гигант#Gigante de Lava#Gigante di lava");
            AddTransl("瘟疫医生", "瘟疫医生#Plague Doctor#ペスト医師#Pestarzt#Docteur de la peste#Чума Доктор#Médico da Peste#Medico della Peste");
            AddTransl("角斗士体型", "角斗士体型#Gladiator Form#グラディエーター形態#Gladiator Form#Forme de gladiateur#Форма гладиатора#Forma de Gladiador#Forma di Gladiatore");
            AddTransl("熔岩巨人体型", "熔岩巨人体型#Lava Giant Form#溶岩巨人形態#Lavagigant Form#Forme de géant de lave#Форма лавового гиганта#Forma de Gigante de Lava#Forma di Gigante di Lava");
            AddTransl("矮人体型", "矮人体型#Dwarf Form#ドワーフ形態#Zwerg Form#Forme de nain#Форма гнома#Forma de Anão#Forma di Nano");
            AddTransl("病变体", "病变体#Mutant#ミュータント#Mutant#Mutant#Мутант#Mutante#Mutante");
            AddTransl("吐毒", "吐毒#Poison Spit#毒吐き#Giftspritzen#Crachat empoisonné#Ядовитый плевок#Cuspe Venenoso#Sputo Velenoso");
            AddTransl("黑雾", "黑雾#Dark Mist#闇の霧#Dunkler Nebel#Brume noire#Темный туман#Névoa Negra#Nebbia Oscura");
            AddTransl("瘟疫召唤", "瘟疫召唤#Plague Summon#疫病召喚#Seuchenbeschwörung#Invocation de peste#Вызов чумы#Invocação de Peste#Invocazione di Peste");
            AddTransl("熔岩发射", "熔岩发射#Lava Blast#溶岩ブラスト#Lavageschoss#Tir de lave#Выстрел лавы#Explosão de Lava#Esplosione di Lava");
            AddTransl("暴怒", "暴怒#Rage#激怒#Wut#Rage#Ярость#Raiva#Rabbia");
            AddTransl("锤子切换", "锤子切换#Hammer Switch#ハンマー切り替え#Hammerwechsel#Changement de marteau#Переключение молота#Troca de Martelo#Cambio di Martello");
            AddTransl("熔岩巨人拳", "熔岩巨人拳#Lava Giant Fist#溶岩巨人拳#Lavagigantenfaust#Poing de géant de lave#Кулак лавового гиганта#Punho de Gigante de Lava#Pugno di Gigante di Lava");
            AddTransl("重装战锤", "重装战锤#Heavy Warhammer#重装戦鎚#Schwere Kriegshammer#Marteau de guerre lourd#Тяжелый боевой молот#Martelo de Guerra Pesado#Mazza da Guerra Pesante");
            AddTransl("重装盾牌", "重装盾牌#Heavy Shield#重装シールド#Schwerer Schild#Bouclier lourd#Тяжелый щит#Escudo Pesado#Scudo Pesante");
            AddTransl("西福斯短剑", "西福斯短剑#Sefos Shortsword#セフォス短剣#Sefos Kurzschwert#Épée courte de Sefos#Короткий меч Сефоса#Espada Curta de Sefos#Spada Corta di Sefos");
            AddTransl("角斗士拳", "角斗士拳#Gladiator's Fist#グラディエーターの拳#Gladiatorenfaust#Poing de gladiateur#Кулак гладиатора#Punho de Gladiador#Pugno di Gladiatore");
            AddTransl("手杖", "手杖#Staff#杖#Stab#Bâton#Посох#Cajado#Bastone");
            AddTransl("提灯", "提灯#Lantern#提灯#Laterne#Lanterne#Фонарь#Lanterna#Lanterna");
            AddTransl("病变魔之盾", "病变魔之盾#Mutant Demon's Shield#ミュータントデーモンの盾#Mutanten Dämonenschild#Bouclier de démon mutant#Щит демона-мутанта#Escudo de Demônio Mutante#Scudo di Demone Mutante");
            AddTransl("病变魔之剑", "病变魔之剑#Mutant Demon's Sword#ミュータントデーモンの剣#Mutanten Dänomenschwert#Épée de démon mutant#Меч демона-мутанта#Espada de Demônio Mutante#Spada di Demone Mutante");
            AddTransl("树杈", "树杈#Branch#枝#Zweig#Branche#Ветка#Ramo#Ramo");
        }
        
    
        /// <summary>
        /// Each method builds one unit blueprint in the Secret faction from assets in the "Mod"
        /// bundle. Components added here with AddComponent go onto the bundle's loaded prefab
        /// assets, so every unit spawned from those prefabs carries them. Running a method twice
        /// adds a second copy.
        /// </summary>
        public static class Units
        {
            /// <summary>
            /// The first two lines attach StoneThrower to one prefab, wire its stonePrefab, and add
            /// StoneThrower.DestorySelf to the stone prefab. Both prefabs are then used below. The
            /// new blueprint is created from the Secret faction's UNIT_SECRET_ICEGIANT blueprint.
            /// </summary>
            public static void FireGiant(LandfallContentDatabase db)
            {
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("熔岩发射").AddComponent<StoneThrower>().stonePrefab = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("石头");
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("石头").AddComponent<StoneThrower.DestorySelf>();
                UnitBlueprint bp = SLMATool.CreateUnit("熔岩巨人", SLMALoader.SDic["blueprints"]["UNIT_SECRET_ICEGIANT"] as UnitBlueprint, SLMALoader.SDic["factions"]["Secret"] as Faction, mod.GetAssetBundle("Mod").LoadAsset<Sprite>("火巨人"));
                bp.UnitBase = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("熔岩巨人");
                bp.RightWeapon = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("熔岩巨人拳");
                // Both hands reference the same weapon prefab.
                bp.LeftWeapon = bp.RightWeapon;
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("红温").AddComponent<DoMoveWhenEffect>();
                bp.m_props = new UnityEngine.GameObject[]
                {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("火巨人服装 - 副本"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("火巨人服装")
                };
                // These two prefabs, including the one given StoneThrower above, are listed as
                // objects to spawn as children of the unit.
                bp.objectsToSpawnAsChildren = new UnityEngine.GameObject[]
               {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("熔岩发射"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("红温"),
               };
                // The stat values are set after CreateUnit returns, so they are written over
                // whatever values CreateUnit produced.
                bp.Entity.SetUnlockKey("FireGiant");
                bp.health = 12000f;
                bp.forceCost = 10000u;
            }
            /// <summary>
            /// Unlike FireGiant, no base blueprint is passed to CreateUnit here. The weapons, props
            /// and children are all taken from the "Mod" bundle.
            /// </summary>
            public static void Gladiator(LandfallContentDatabase db)
            {
                UnitBlueprint bp = SLMATool.CreateUnit("角斗士", null, SLMALoader.SDic["factions"]["Secret"] as Faction, mod.GetAssetBundle("Mod").LoadAsset<Sprite>("短剑角斗士图标"));
                bp.UnitBase = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士模型");
                bp.RightWeapon = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士剑");
                bp.LeftWeapon = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士拳");
                // WeaponAddEffectPoss is added to the left-hand weapon prefab. Its EffectPrefab is
                // the UnitEffectBase found in the bundle's effect prefab, and poss is set to 30.1.
                var weffect = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士拳").AddComponent<WeaponAddEffectPoss>();
                weffect.poss = 30.1f;
                weffect.EffectPrefab = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("E_眩晕").GetComponentInChildren<UnitEffectBase>();
                bp.m_props = new UnityEngine.GameObject[]
                {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士01"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士02"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士03"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士04"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士05"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士06"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士07"),                    
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("角斗士08")
                };
                bp.objectsToSpawnAsChildren = new UnityEngine.GameObject[]
               {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("狂暴"),
               };
                bp.Entity.SetUnlockKey("Gladiator");
                // The voice is set in two ways: the VocalPathData fields, and the private deathRef
                // and vocalRef fields through SetField. The category and effect names in those
                // paths must exist in the game's sound bank.
                bp.VocalPathData.Category = "Viking Attack Vocals";
                bp.VocalPathData.Effect = "Berserker";
                bp.VocalPathData.EffectPitch = 1f;
                bp.VocalPathData.EffectVolume = 1f;
                bp.SetField<UnitBlueprint>("deathRef", "Viking Death Vocals/Berserker");
                bp.SetField<UnitBlueprint>("vocalRef", "Viking Attack Vocals/Berserker");
                bp.health = 580f;
                bp.forceCost = 500u;
                bp.massMultiplier = 1.5f;
            }
            /// <summary>
            /// The hammer prefab used as the right weapon gets CanChangeMode. The spawned-child
            /// prefab gets HammerChageMode, wired to two bundle materials and a heal effect prefab.
            /// </summary>
            public static void Dwarves(LandfallContentDatabase db)
            {
                UnitBlueprint bp = SLMATool.CreateUnit("重装矮人", null, SLMALoader.SDic["factions"]["Secret"] as Faction, mod.GetAssetBundle("Mod").LoadAsset<Sprite>("重装矮人图标"));
                bp.UnitBase = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人体型");
                bp.RightWeapon = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("重装战锤");
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("重装战锤").AddComponent<CanChangeMode>();
                bp.LeftWeapon = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("重装盾牌");
                bp.m_props = new UnityEngine.GameObject[]
                {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人01"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人02"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人03"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人04"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人05"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人06"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人07"),                    
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人08"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("矮人09")
                };
                bp.objectsToSpawnAsChildren = new UnityEngine.GameObject[]
               {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("锤子形态切换"),
               };
                // The prefab is already listed in objectsToSpawnAsChildren above. Adding the
                // component afterwards is still seen by spawned units, because both refer to the
                // same prefab asset.
                var hammerSwitch = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("锤子形态切换").AddComponent<HammerChageMode>();
                hammerSwitch.green = mod.GetAssetBundle("Mod").LoadAsset<UnityEngine.Material>("Glow Green");
                hammerSwitch.red = mod.GetAssetBundle("Mod").LoadAsset<UnityEngine.Material>("Glow Red");
                hammerSwitch.Heal = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("E_治愈");
                bp.voiceBundle = mod.GetAssetBundle("Mod").LoadAsset<VoiceBundle>("矮人Voice");
                // Validate runs after the voice bundle is assigned but before health, cost, mass,
                // size and speed are set, so it sees the values from before those assignments.
                bp.Validate();
                bp.health = 1800f;
                bp.forceCost = 1500u;
                bp.massMultiplier = 20f;
                bp.Entity.SetUnlockKey("Dwarves");
                bp.sizeMultiplier = 1.2f;
                bp.movementSpeedMuiltiplier = 1.2f;
            }
            
        }
    }
}
