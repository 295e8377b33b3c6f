/*
 * A BepInEx plugin that, on Awake, starts a coroutine to set up the mod once the game's services
 * exist. After the content database is passed to UManager, Harmony patches are applied and
 * UManager's edit callbacks are registered with GOSLMA. Every UnitBlueprint is then run through
 * UManager.EditBlueprint.
 */
using BepInEx;
using DM;
using HarmonyLib;
using System.Collections;
using UnityEngine;
namespace AlnoLio
{
    [BepInPlugin("calbetec", "jalvevia.cc.calbetec", "1.0.0")]
    class Loader : BaseUnityPlugin
    {
        void Awake() => StartCoroutine(Load());
        IEnumerator Load()
        {
            // Each wait blocks the coroutine until its condition holds, so setup cannot run before
            // the ServiceLocator and the save loader service are available.
            yield return new WaitUntil(() => FindObjectOfType<ServiceLocator>() != null);
            yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);
            yield return new WaitForSecondsRealtime(0.3f);
            SLMALoader.GetInstance();
            LandfallContentDatabase db = ContentDatabase.Instance().LandfallContentDatabase;
            UManager.Init(db);
            // The Harmony id is UManager.modname, which is read only after UManager.Init has
            // received the database.
            new Harmony(UManager.modname).PatchAll();
            GOSLMA.EditWeapons.Add(UManager.EditWeapons);
            GOSLMA.EditClothes.Add(UManager.EditClothes);
            GOSLMA.EditCombatMoves.Add(UManager.EditCombatMoves);
            GOSLMA.CodeAfterSpawn.Add(UManager.CodeAfterSpawn);
            GOSLMA.EditProjectiles.Add(UManager.EditProjectiles);
            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene, so
            // blueprints outside the current scene are edited as well.
            foreach (Landfall.TABS.UnitBlueprint unitBlueprint in Resources.FindObjectsOfTypeAll<Landfall.TABS.UnitBlueprint>())
                UManager.EditBlueprint(unitBlueprint, db);
            Debug.Log("Loaded " + UManager.modname + " Successfully");
            Debug.Log(UManager.modname + "is made in SYREVAN by NorriRo");
            Debug.Log(UManager.modder + "wished you a pleasant trip");
        }
    }
}
