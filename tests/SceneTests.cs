/*
 * Checks what the started plug-in changes when the host loads scenes: the unit creator's base list
 * gains one entry per bundle base, and one campaign level gets a Core object while another does
 * not.
 */
using System.Linq;
using AlnoLio;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests
{
    [Fact]
    public void Unit_creator_gets_a_base_for_each_bundle_base()
    {
        Host.StartPlugin();
        SceneManager.LoadScene("UnitCreator_GamepadUI");
        var bases = Object.FindObjectOfType<UnitEditorManager>().UnitBases;
        Assert.Equal("Humanoid", bases[0].BaseDisplayName);
        // The list keeps the game's Humanoid at index 0 and appends the bundle bases in
        // UManager.bases order, so Skip(1) with Zip pairs each entry with its source.
        Assert.Equal(UManager.bases.Count + 1, bases.Length);
        foreach (var (wrapper, unitBase) in bases.Skip(1).Zip(UManager.bases))
        {
            Assert.Equal(unitBase.Entity.Name, wrapper.BaseDisplayName);
            Assert.Equal("MoreContent Custom:" + unitBase.Entity.Name, wrapper.UnitBaseBlueprint.name);
            Assert.Same(unitBase.gameObject, wrapper.UnitBaseBlueprint.UnitBase);
            Assert.Equal(CharacterItem.UnitBaseRestrictions.None, wrapper.UnitBaseRestriction);
        }
    }

    [Fact]
    public void Campaign_level_gets_Core_with_its_unlock_and_other_scenes_none()
    {
        Host.StartPlugin();
        SceneManager.LoadScene("03_Lvl2_Ancient_VC");
        // Core sits at the origin with exactly one descendant, an instantiated unlock object.
        var core = Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == "Core");
        Assert.Equal(Vector3.zero, core.transform.position);
        Assert.Equal("UnlockGladiator(Clone)", Assert.Single(core.GetComponentsInChildren<Transform>().Skip(1)).name);
        // Loading a different level must not create Core.
        SceneManager.LoadScene("02_Lvl2_Tribal");
        Assert.DoesNotContain(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.name == "Core");
    }
}
