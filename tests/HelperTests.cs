/*
 * Checks the mod's static helpers and extension methods against a world rebuilt by Host. They
 * cover recolouring or swapping renderer materials, small array and vector conversions, and
 * deferred component removal. They also cover editing conditional-event values, cloning
 * Halfling_Jump into a pooled move, registering bundle contents in HelpLibrary, and building a
 * sprite from an embedded image. CreateNewMove needs SLMALoader initialised first, so that its
 * moves dictionary holds the template.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlnoLio;
using FhpSLib;
using FhpSLib.BundleModCore;
using Landfall.TABS;
using SLMA.UPool;
using UnityEngine;
using Xunit;

public class HelperTests
{
    [Fact]
    public void RendererColorChanger_colours_each_material_or_gives_each_renderer_the_array()
    {
        Host.NewWorld();
        var standard = Shader.Find("Standard");
        var a = new GameObject("A").AddComponent<MeshRenderer>();
        var b = new GameObject("B").AddComponent<MeshRenderer>();
        a.materials = new[] { new Material(standard) };
        b.materials = new[] { new Material(standard), new Material(standard) };
        // The colour overload sets the colour on every material of every renderer: the one slot on
        // a and both slots on b.
        STool.RendererColorChanger(new Renderer[] { a, b }, new Color(1, 0, 0));
        Assert.All(a.materials.Concat(b.materials), m => Assert.Equal(new Color(1, 0, 0), m.color));

        var array = new[] { new Material(standard) };
        // The material-array overload gives each renderer the array's contents, shrinking b from
        // two slots to one.
        STool.RendererColorChanger(new[] { a, b }, array);
        Assert.Equal(array, a.materials);
        Assert.Equal(array, b.materials);
    }

    [Fact]
    public void ToList_copies_the_array_in_order()
    {
        Assert.Equal(new List<int> { 3, 1, 2 }, STool.ToList(new[] { 3, 1, 2 }));
    }

    [Fact]
    public void AddV3_offsets_a_new_vector()
    {
        Assert.Equal(new Vector3(2, 3, 4), STool.AddV3(new Vector3(1, 1, 1), 1, 2, 3));
    }

    [Fact]
    public void TryChangeColorbyindex_replaces_only_slot_0_of_the_first_renderer_with_materials()
    {
        Host.NewWorld();
        var standard = Shader.Find("Standard");
        var body = new GameObject("Body");
        body.AddComponent<TeamColor>();
        // Empty has a renderer with no materials and comes first, so the first renderer with
        // materials is First. Second must be left alone.
        Host.Child(body, "Empty").AddComponent<MeshRenderer>();
        var first = Host.Child(body, "First").AddComponent<SkinnedMeshRenderer>();
        var second = Host.Child(body, "Second").AddComponent<MeshRenderer>();
        var kept = new[] { new Material(standard), new Material(standard), new Material(standard) };
        first.materials = new[] { kept[0], kept[1] };
        second.materials = new[] { kept[2] };
        body.TryChangeColorbyindex(new Color(0, 1, 0, 0.5f), 0);
        Engine.Step();
        var faded = first.materials[0];
        // Slot 0 becomes a new material with the given colour, render queue 3000 and the same
        // Standard shader, while slot 1 keeps its original material.
        Assert.Equal((new Color(0, 1, 0, 0.5f), 3000, standard), (faded.color, faded.renderQueue, faded.shader));
        Assert.Equal(new[] { faded, kept[1] }, first.materials);
        Assert.Same(kept[2], second.materials.Single());
        // The body's TeamColor is gone once the frame has run.
        Assert.Null(body.GetComponent<TeamColor>());
    }

    [Fact]
    public void DestoryAll_destroys_each_such_component_at_the_end_of_the_frame()
    {
        Host.NewWorld();
        var move = new GameObject("Move");
        move.AddComponent<DodgeMove>();
        Host.Child(move, "Inner").AddComponent<DodgeMove>();
        move.AddComponent<SpecialAbility>();
        move.DestoryAll<DodgeMove>();
        // Removal is deferred: both DodgeMoves, including the child's, remain until the frame
        // ends, and the SpecialAbility is never touched.
        Assert.Equal(2, move.GetComponentsInChildren<DodgeMove>().Length);
        Engine.Step();
        Assert.Empty(move.GetComponentsInChildren<DodgeMove>());
        Assert.NotNull(move.GetComponent<SpecialAbility>());
    }

    [Fact]
    public void SetMoveConditionalValue_updates_each_matching_condition_or_appends_one()
    {
        var instance = new ConditionalEventInstance
        {
            conditions = new[] { EventCondition.ConditionType.Distance, EventCondition.ConditionType.Health, EventCondition.ConditionType.Distance }
                .Select(t => new EventCondition { conditionType = t }).ToArray()
        };
        // Both Distance entries become Below 5, while the Health entry keeps its defaults of Above
        // and 0.
        instance.SetMoveConditionalValue(EventCondition.ConditionType.Distance, EventCondition.ValueType.Below, 5);
        Assert.Equal(new[] { (EventCondition.ValueType.Below, 5f), (EventCondition.ValueType.Above, 0f), (EventCondition.ValueType.Below, 5f) },
            instance.conditions.Select(c => (c.valueType, c.value)));

        // An instance with no conditions gets a single new condition of the requested type
        // appended.
        var empty = new ConditionalEventInstance();
        empty.SetMoveConditionalValue(EventCondition.ConditionType.Health, EventCondition.ValueType.Below, 0.5f);
        var added = Assert.Single(empty.conditions);
        Assert.Equal((EventCondition.ConditionType.Health, EventCondition.ValueType.Below, 0.5f), (added.conditionType, added.valueType, added.value));
    }

    [Fact]
    public void CreateNewMove_pools_a_copy_of_Halfling_Jump_without_its_dodge_or_listeners()
    {
        Host.NewWorld();
        SLMALoader.GetInstance();
        var jump = (GameObject)SLMALoader.SDic["moves"]["Halfling_Jump"];
        bool fired = false;
        // Listeners on the template's first event would set fired if the copy kept them. Invoking
        // the copy's events must leave it false.
        jump.GetComponent<ConditionalEvent>().events[0].turnOnEvent.AddListener(() => fired = true);
        jump.GetComponent<ConditionalEvent>().events[0].continuousEvent.AddListener(() => fired = true);
        var move = UManager.CreateNewMove("Leap");
        Engine.Step();
        // The copy is renamed, parented under the pool object and marked DontSave. Its DodgeMove
        // is removed while the template keeps its own.
        Assert.Equal(("Leap", MyPool.Pooler.transform, HideFlags.DontSave), (move.name, move.transform.parent, move.hideFlags));
        Assert.Null(move.GetComponent<DodgeMove>());
        Assert.NotNull(jump.GetComponent<DodgeMove>());
        move.GetComponent<ConditionalEvent>().events[0].turnOnEvent.Invoke();
        move.GetComponent<ConditionalEvent>().events[0].continuousEvent.Invoke();
        Assert.False(fired);
    }

    [Fact]
    public void LoadAssetBundle_registers_a_named_bundle_and_refuses_a_missing_one()
    {
        Host.NewWorld();
        // Each line gives an object type, a name and an optional component type for the test
        // bundle. Decor has no component, so it is neither a weapon nor a projectile.
        var text = "UnityEngine.GameObject\tSpear\tLandfall.TABS.WeaponItem\nUnityEngine.GameObject\tRock\tLandfall.TABS.ProjectileEntity\n"
            + "UnityEngine.GameObject\tDecor\nLandfall.TABS.UnitBlueprint\tSpearman\nLandfall.TABS.Faction\tTribe\n";
        var bundle = AssetBundle.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        var mod = SLMABundleMod.CreatSLMABundleMod("Extra", "1.0");
        mod.AddAssetBundle("Extra", bundle);
        // A bundle name the mod does not hold returns false. The added one registers weapons and
        // projectiles keyed by Entity GUID, and blueprints and factions among the values.
        Assert.False(UManager.LoadAssetBundle(mod, "Missing"));
        Assert.True(UManager.LoadAssetBundle(mod, "Extra"));
        var spear = bundle.LoadAsset<GameObject>("Spear");
        var rock = bundle.LoadAsset<GameObject>("Rock");
        Assert.Same(spear, HelpLibrary.m_weapons[spear.GetComponent<WeaponItem>().Entity.GUID]);
        Assert.Same(rock, HelpLibrary.m_projectiles[rock.GetComponent<ProjectileEntity>().Entity.GUID]);
        Assert.Contains(bundle.LoadAsset<UnitBlueprint>("Spearman"), HelpLibrary.m_unitBlueprints.Values);
        Assert.Contains(bundle.LoadAsset<Faction>("Tribe"), HelpLibrary.m_factions.Values);
        // The asset table ends with four entries for the five assets in the bundle.
        Assert.Equal(4, Host.AssetTable().Count);
    }

    [Fact]
    public void GetSprite_makes_a_sprite_of_an_embedded_image_sized_by_its_texture()
    {
        // The rect starts at the origin and spans the texture's own size, so a 3 by 2 image gives
        // a 3 by 2 rect.
        var sprite = UManager.GetSprite("icon.png");
        Assert.Equal((3, 2), (sprite.texture.width, sprite.texture.height));
        Assert.Equal((new Rect(0, 0, 3, 2), new Vector2(0.5f, 0.5f)), (sprite.rect, sprite.pivot));
    }
}
