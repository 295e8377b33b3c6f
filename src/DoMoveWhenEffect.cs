using Landfall.Modding;
using SLMA.UPool;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using AlnoLio;
using UPM;
using Landfall.TABS;

public class DoMoveWhenEffect : MonoBehaviour
{
    public Unit unit;

    void Update()
    {
        // Checks every frame until a fire effect is found; a match is recognised by name only.
        if (unit.gameObject.GetComponentInChildren<UnitEffectBase>())
        {
            foreach(var effect in unit.gameObject.GetComponentsInChildren<UnitEffectBase>())
            if (effect.name.ToUpper().Contains("FIRE") || effect.name.Contains("火"))
            {
                Destroy(effect.gameObject);
                // Removing the fire, spawning flames on the googly eye and arming a counted
                // explosion happen once, then the loop ends and this component deletes itself to
                // stop repeating.
                Instantiate<GameObject>(UManager.mod.GetAssetBundle("Mod").LoadAsset<GameObject>("火"), GetComponentInParent<Unit>().GetComponentInChildren<GooglyEye>().gameObject.transform);
                GetComponentInChildren<ParticleSystem>().Play();
                GetComponentInChildren<CountEvent>().countEvent.AddListener(() => GetComponentInChildren<Explosion>().Explode());
                GetComponentInChildren<CountEvent>().StartCounting();
                Destroy(GetComponentInChildren<DoMoveWhenEffect>());
                break;
            }
        }
    }

    void Start()
    {
        unit = GetComponentInParent<Unit>();
    }
}
