/*
 * Checks that the plug-in, started through the chainloader in a fresh host world, waits before
 * loading, hooks its spawn callbacks, registers its asset bundle content with the game's lookups,
 * builds three units in the Secret faction, orders that faction and adds translations. Most tests
 * first call Host.StartPlugin, which blocks until UManager.mod is set, so every later assertion
 * reads the loaded bundle and the static tables it filled. Test parallelization is disabled for
 * the assembly, so each test rebuilds the one shared world before starting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlnoLio;
using BepInEx.Bootstrap;
using DM;
using FhpSLib;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using UnityEngine;
using Xunit;

public class LoadingTests
{
    /// <summary>
    /// Reloads the same bundle by its "Mod" name; valid only after the plug-in has started.
    /// </summary>
    static AssetBundle Bundle => UManager.mod.GetAssetBundle("Mod");

    [Fact]
    public void Start_waits_for_the_game_then_loads_and_adds_its_hooks()
    {
        Host.NewWorld();
        var started = Time.realtimeSinceStartup;
        Chainloader.Start(typeof(UManager).Assembly);
        // A single engine step must not be enough: loading is deferred rather than done during
        // Chainloader.Start.
        Engine.Step();
        Assert.Null(UManager.mod);
        Assert.True(Engine.StepUntil(() => UManager.mod != null));
        // At least 0.3 seconds of real time pass before the mod appears.
        Assert.True(Time.realtimeSinceStartup - started >= 0.3f);
        // The casts pick the method group as the exact delegate type of each GOSLMA list, so
        // Contains matches by delegate equality on method and target.
        Assert.Contains((Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>)UManager.EditWeapons, GOSLMA.EditWeapons);
        Assert.Contains((Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>)UManager.EditClothes, GOSLMA.EditClothes);
        Assert.Contains((Action<GameObject, int, Unit, LandfallContentDatabase>)UManager.EditCombatMoves, GOSLMA.EditCombatMoves);
        Assert.Contains((Action<Unit, LandfallContentDatabase>)UManager.CodeAfterSpawn, GOSLMA.CodeAfterSpawn);
        Assert.Contains((Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>)UManager.EditProjectiles, GOSLMA.EditProjectiles);
    }

    [Fact]
    public void Init_registers_the_bundle_content_with_the_game()
    {
        Host.StartPlugin();
        // Checks both the given HelpLibrary lookup and the content database's private
        // non-streamable asset table map the component's entity GUID to the very same bundle
        // object.
        void Registered<T>(Dictionary<DatabaseID, GameObject> lookup, string name) where T : Component, IDatabaseEntity
        {
            var asset = Host.Bundled(name);
            Assert.Same(asset, lookup[asset.GetComponent<T>().Entity.GUID]);
            Assert.Same(asset, Host.AssetTable()[asset.GetComponent<T>().Entity.GUID]);
        }
        Registered<WeaponItem>(HelpLibrary.m_weapons, "重装战锤");
        Registered<ProjectileEntity>(HelpLibrary.m_projectiles, "石头");
        Registered<PropItem>(HelpLibrary.m_characterProps, "矮人01");
        Registered<SpecialAbility>(HelpLibrary.m_combatMoves, "狂暴");
        Registered<Unit>(HelpLibrary.m_unitBases, "矮人体型");

        // The game's Humanoid base serves as the source whose shared parts the bundle base must
        // reuse.
        var humanoid = (GameObject)SLMALoader.SDic["bases"]["Humanoid"];
        // Three bases are collected from the bundle.
        Assert.Equal(3, UManager.bases.Count);
        var color = Host.Bundled("矮人体型").GetComponent<TeamColor>();
        Assert.Same(humanoid.GetComponent<TeamColor>().redMaterial, color.redMaterial);
        Assert.Equal(0, color.materialID);
        Assert.Same(humanoid.GetComponent<EyeSpawner>().eyeObject, Host.Bundled("矮人体型").GetComponent<EyeSpawner>().eyeObject);
        // The bundle material ends up using the host's Standard shader.
        Assert.Same(Shader.Find("Standard"), Bundle.LoadAsset<Material>("Glow Red").shader);
        // The bundle's single sound bank category is merged into the live sound player's bank.
        Assert.Contains(Bundle.LoadAllAssets<SoundBank>().Single().Categories.Single(), ServiceLocator.GetService<SoundPlayer>().soundBank.Categories);
        var voice = Bundle.LoadAsset<VoiceBundle>("矮人Voice");
        Assert.Same(voice, Host.VoiceTable()[voice.Entity.GUID]);
        // Unit workshop content is refreshed after loading.
        Assert.Contains(WorkshopContentType.Unit, ServiceLocator.GetService<CustomContentLoaderModIO>().refreshed);
        // Exactly one ScenesManager exists, on a root named MapsCore marked DontSave.
        var core = Assert.Single(Resources.FindObjectsOfTypeAll<ScenesManager>()).gameObject;
        Assert.Equal(("MapsCore", HideFlags.DontSave), (core.name, core.hideFlags));
    }

    [Fact]
    public void Init_skips_a_projectile_and_a_voice_that_the_game_already_holds()
    {
        var harmony = new Harmony("tests");
        // Postfix on LoadFromStream runs AlreadyHeld on the bundle as soon as it is opened, before
        // the plug-in registers anything; the finally removes the patch so later tests see normal
        // loading.
        harmony.Patch(typeof(AssetBundle).GetMethod(nameof(AssetBundle.LoadFromStream)), postfix: new HarmonyMethod(typeof(LoadingTests), nameof(AlreadyHeld)));
        try { Host.StartPlugin(); }
        finally { harmony.UnpatchAll("tests"); }
        // Loading must still run to the end and add the units despite the duplicate stone and
        // voice.
        Assert.Contains(((Faction)SLMALoader.SDic["factions"]["Secret"]).Units, u => u.name == "熔岩巨人");
    }

    // As if the game had registered the bundle's stone and voice before the plug-in starts.
    static void AlreadyHeld(AssetBundle __result)
    {
        // __result is Harmony's name for the patched method's return value, here the opened
        // bundle.
        var stone = __result.LoadAsset<GameObject>("石头");
        var voice = __result.LoadAsset<VoiceBundle>("矮人Voice");
        var stoneID = stone.GetComponent<ProjectileEntity>().Entity.GUID;
        // Indexer assignment places the entries without failing if a key exists.
        HelpLibrary.m_projectiles[stoneID] = stone;
        Host.AssetTable()[stoneID] = stone;
        Host.VoiceTable()[voice.Entity.GUID] = voice;
        Host.AssetTable()[voice.Entity.GUID] = voice;
    }

    [Fact]
    public void Init2_adds_the_three_units_to_Secret_with_their_parts()
    {
        Host.StartPlugin();
        var secret = ((Faction)SLMALoader.SDic["factions"]["Secret"]).Units;

        var giant = secret.Single(u => u.name == "熔岩巨人");
        // Tuples let one assertion cover several fields at once.
        Assert.Equal((Host.Bundled("熔岩巨人"), Host.Bundled("熔岩巨人拳"), Host.Bundled("熔岩巨人拳")), (giant.UnitBase, giant.RightWeapon, giant.LeftWeapon));
        Assert.Equal(new[] { Host.Bundled("熔岩发射"), Host.Bundled("红温") }, giant.objectsToSpawnAsChildren);
        // The u and f suffixes give the expected tuple the fields' exact types, so the tuples
        // compare equal.
        Assert.Equal(("FireGiant", 12000f, 10000u, 2), (giant.Entity.UnlockKey, giant.health, giant.forceCost, giant.m_props.Length));
        Assert.Same(Host.Bundled("石头"), Host.Bundled("熔岩发射").GetComponent<StoneThrower>().stonePrefab);
        Assert.NotNull(Host.Bundled("石头").GetComponent<StoneThrower.DestorySelf>());
        Assert.NotNull(Host.Bundled("红温").GetComponent<DoMoveWhenEffect>());

        var gladiator = secret.Single(u => u.name == "角斗士");
        Assert.Equal((Host.Bundled("角斗士模型"), Host.Bundled("角斗士剑"), Host.Bundled("角斗士拳")), (gladiator.UnitBase, gladiator.RightWeapon, gladiator.LeftWeapon));
        Assert.Equal(("Gladiator", 580f, 500u, 1.5f, 8), (gladiator.Entity.UnlockKey, gladiator.health, gladiator.forceCost, gladiator.massMultiplier, gladiator.m_props.Length));
        Assert.Equal(("Viking Attack Vocals", "Berserker"), (gladiator.VocalPathData.Category, gladiator.VocalPathData.Effect));
        // deathRef is private, so it is read by reflection; it joins death category and effect
        // with a slash.
        Assert.Equal("Viking Death Vocals/Berserker", typeof(UnitBlueprint).GetField("deathRef", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gladiator));
        var stun = Host.Bundled("角斗士拳").GetComponent<WeaponAddEffectPoss>();
        Assert.Equal((30.1f, Host.Bundled("E_眩晕").GetComponent<UnitEffectBase>()), (stun.poss, stun.EffectPrefab));

        var dwarf = secret.Single(u => u.name == "重装矮人");
        Assert.Equal((Host.Bundled("矮人体型"), Host.Bundled("重装战锤"), Host.Bundled("重装盾牌")), (dwarf.UnitBase, dwarf.RightWeapon, dwarf.LeftWeapon));
        Assert.Equal(("Dwarves", 1800f, 1500u, 20f, 1.2f, 1.2f, 9), (dwarf.Entity.UnlockKey, dwarf.health, dwarf.forceCost, dwarf.massMultiplier, dwarf.sizeMultiplier, dwarf.movementSpeedMuiltiplier, dwarf.m_props.Length));
        Assert.Same(Bundle.LoadAsset<VoiceBundle>("矮人Voice"), dwarf.voiceBundle);
        Assert.NotNull(Host.Bundled("重装战锤").GetComponent<CanChangeMode>());
        var hammer = Host.Bundled("锤子形态切换").GetComponent<HammerChageMode>();
        // The mode-switch component holds both glow materials and the healing effect prefab.
        Assert.Equal((Bundle.LoadAsset<Material>("Glow Red"), Bundle.LoadAsset<Material>("Glow Green"), Host.Bundled("E_治愈")), (hammer.red, hammer.green, hammer.Heal));
    }

    [Fact]
    public void Init3_sorts_Secret_by_cost()
    {
        Host.StartPlugin();
        var secret = ((Faction)SLMALoader.SDic["factions"]["Secret"]).Units;
        // Expected order follows cost, e.g. 500 for the gladiator, then 1500 for the dwarf, then
        // the game's ice giant, then the giant at 10000.
        Assert.Equal(new[] { "角斗士", "重装矮人", "UNIT_SECRET_ICEGIANT", "熔岩巨人" }, secret.Select(u => u.name));
    }

    [Fact]
    public void DoTrans_adds_each_name_in_all_eight_languages()
    {
        Host.StartPlugin();
        var dwarf = new[] { "重装矮人", "Heavy Dwarf", "ヘビー・ドワーフ", "Schwere Zwerg", "Nain lourd", "Тяжелый гном", "Anão Pesado", "Nano pesante" };
        var languages = new[] { Localizer.Language.CN, Localizer.Language.EN, Localizer.Language.JP, Localizer.Language.DE, Localizer.Language.FR, Localizer.Language.RU, Localizer.Language.ES, Localizer.Language.IT };
        // The two arrays pair up by index, so the n-th name is the text for the n-th language.
        Assert.Equal(dwarf, languages.Select(l => Localizer.GetText("重装矮人", l)));
        Assert.Equal("Branch", Localizer.GetText("树杈"));
    }

    /// <summary>
    /// Only NewWorld is called, so AddTransl is exercised directly without the bundle loaded.
    /// </summary>
    [Fact]
    public void AddTransl_throws_on_fewer_than_eight_parts_and_on_a_key_added_twice()
    {
        Host.NewWorld();
        // A value that yields fewer than eight parts throws IndexOutOfRangeException instead of
        // adding a partial entry.
        Assert.Throws<IndexOutOfRangeException>(() => UManager.AddTransl("短", "一##二#3#4#5#6#7"));
        UManager.AddTransl("键", "1#2#3#4#5#6#7#8");
        // The same key added a second time throws ArgumentException.
        Assert.Throws<ArgumentException>(() => UManager.AddTransl("键", "1#2#3#4#5#6#7#8"));
    }
}
