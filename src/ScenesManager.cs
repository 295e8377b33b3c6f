/*
 * Reacts to scene loads by adjusting specific scenes. In the unit creator scene, it finds the
 * UnitEditorManager and appends one entry per base in UManager.bases. Each entry uses a new
 * blueprint cloned from the CustomWobbler blueprint and points at that base's game object. In
 * three named campaign levels, it instead creates an object called "Core" at the origin and
 * instantiates a matching prefab from the "Mod" asset bundle under it.
 */
using DM;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using Landfall.TABS.GameState;
using Landfall.TABS.Services;
using SLMA;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScenesManager : MonoBehaviour
{
    /// <summary>
    /// The handler is hooked up in the constructor, so every constructed instance adds its own
    /// subscription.
    /// </summary>
    public ScenesManager()
    {
        SceneManager.sceneLoaded += SceneLoaded;
    }
    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name == "UnitCreator_GamepadUI")
        {
            // The predicate relies on a Component converting to true when present, so Find returns
            // the first root object with a UnitEditorManager. If none exists, the GetComponent
            // call on the null result throws.
            var manager = scene.GetRootGameObjects().ToList().Find((GameObject x) => x.GetComponent<UnitEditorManager>()).GetComponent<UnitEditorManager>();

            // Existing bases are kept and the new ones are appended after them. The whole array is
            // then assigned back at once.
            var bases = manager.UnitBases.ToList();
            foreach (var unitBase in AlnoLio.UManager.bases)
            {
                // The display name is prefixed with "MoreContent Custom:", and the blueprint
                // template is looked up in SLMALoader.SDic under "blueprints".
                var unitBlueprint = SLMATool.CreateUnit("MoreContent Custom:" + unitBase.Entity.Name, (UnitBlueprint)SLMALoader.SDic["blueprints"]["CustomWobbler"], null, null);
                unitBlueprint.UnitBase = unitBase.gameObject;
                bases.Add(new UnitEditorManager.UnitBaseWrapper
                {
                    BaseDisplayName = unitBase.Entity.Name,
                    BaseIcon = unitBase.Entity.SpriteIcon,
                    UnitBaseBlueprint = unitBlueprint,
                    UnitBaseRestriction = CharacterItem.UnitBaseRestrictions.None,
                });
            }
            manager.UnitBases = bases.ToArray();
            // Returning here skips the level checks below, which cannot match this scene anyway.
            return;
        }
        if (scene.name == "01_Lvl2_Tribal_VC")
        {
            var obj =new GameObject();
            obj.name = "Core";
            obj.transform.position = Vector3.zero;
            UnityEngine.GameObject.Instantiate(AlnoLio.UManager.mod.GetAssetBundle("Mod").LoadAsset<UnityEngine.GameObject>("UnlockFireGiant"), obj.transform);
        }
        if (scene.name == "03_Lvl2_Ancient_VC")
        {
            var obj = new GameObject();
            obj.name = "Core";
            obj.transform.position = Vector3.zero;
            UnityEngine.GameObject.Instantiate(AlnoLio.UManager.mod.GetAssetBundle("Mod").LoadAsset<UnityEngine.GameObject>("UnlockGladiator"), obj.transform);
        }
        if (scene.name == "05_Lvl2_Medieval_VC")
        {
            var obj = new GameObject();
            obj.name = "Core";
            obj.transform.position = Vector3.zero;
            UnityEngine.GameObject.Instantiate(AlnoLio.UManager.mod.GetAssetBundle("Mod").LoadAsset<UnityEngine.GameObject>("UnlockDwarves 1"), obj.transform);
        }
    }
}
