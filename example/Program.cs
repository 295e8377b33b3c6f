// The host example: does the mod loader's and the game's part, and no more. It builds the game's
// world, lets the loader add the plug-in, steps frames until the plug-in has loaded, then loads
// the scenes that the plug-in reacts to.
using System;
using System.Linq;
using AlnoLio;
using BepInEx.Bootstrap;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

HostGame.Build();
Chainloader.Start(typeof(UManager).Assembly);
if (!Engine.StepUntil(() => UManager.mod != null)) throw new TimeoutException("the plug-in did not load");

Console.WriteLine("\nFaction Secret, in order:");
foreach (var unit in ((Faction)SLMALoader.SDic["factions"]["Secret"]).Units)
    Console.WriteLine($"  {unit.name}: {unit.GetUnitCost(true)}");
Console.WriteLine("New units in English:");
foreach (var key in new[] { "熔岩巨人", "角斗士", "重装矮人" })
    Console.WriteLine($"  {key}: {Localizer.GetText(key)}");

SceneManager.LoadScene("UnitCreator_GamepadUI");
Console.WriteLine("Unit creator bases:");
foreach (var wrapper in UnityEngine.Object.FindObjectOfType<UnitEditorManager>().UnitBases)
    Console.WriteLine($"  {wrapper.BaseDisplayName} ({wrapper.UnitBaseBlueprint.name})");

foreach (var level in new[] { "01_Lvl2_Tribal_VC", "03_Lvl2_Ancient_VC", "05_Lvl2_Medieval_VC" })
{
    SceneManager.LoadScene(level);
    var core = SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == "Core");
    Console.WriteLine($"{level}: {core.name} at ({core.transform.position.x}, {core.transform.position.y}, {core.transform.position.z}) holds {core.transform.GetChild(0).name}");
}
