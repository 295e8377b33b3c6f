/*
 * A Move that switches the unit's right-hand weapon between an attack mode and a heal mode each
 * time DoMove runs. Start finds the weapon and destroys this object if the weapon has no
 * CanChangeMode component. After picking the next mode, DoMove plays that mode's particles, then
 * CheckMat recolours the weapon and CheckMode rewires its damage event and damage. In Attack mode
 * each damage event calls Explo; in Heal mode each one calls doHeal.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;
using UPM;
using SLMA.UPool;
using AlnoLio;

public class HammerChageMode : Move
{
    /// <summary>
    /// Common is set only by Start. After the first DoMove the mode alternates between Attack and
    /// Heal.
    /// </summary>
    public Mode mode;
    public Unit unit;
    public GameObject weapon;
    public Material red;
    public Material green;
    public GameObject Heal;

    public enum Mode
    {
        Common,
        Attack,
        Heal
    }
    public void Start()
    {
        unit = GetComponentInParent<Unit>();
        weapon = unit.GetComponentInChildren<WeaponHandler>().rightWeapon.gameObject;
        if(!weapon.GetComponent<CanChangeMode>())
            Destroy(gameObject);
        mode = Mode.Common;

    }
    public override void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData)
    {
        if(mode == Mode.Common)
        {
            // The integer overload of Random.Range excludes its upper bound, so this returns 0 or
            // 1, and each mode has an even chance.
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                mode = Mode.Attack;
                weapon.transform.Find("Power").GetComponentInChildren<ParticleSystem>().Play();
            }

            else
            {
                mode = Mode.Heal;
                weapon.transform.Find("Heal").GetComponentInChildren<ParticleSystem>().Play();
                // Entering Heal mode applies the heal twice at once, separately from the heals
                // that later hits trigger.
                doHeal();
                doHeal();
            }

        }
        else if (mode == Mode.Attack)
        {
            mode = Mode.Heal;
            weapon.transform.Find("Heal").GetComponentInChildren<ParticleSystem>().Play();
            doHeal();
            doHeal();
        }
        else if (mode == Mode.Heal)
        {
            mode = Mode.Attack;
            weapon.transform.Find("Power").GetComponentInChildren<ParticleSystem>().Play();
        }
        CheckMat();
        CheckMode();
    }

    public void CheckMode()
    {
        if (mode == Mode.Attack)
        {
            // Swapping in a fresh UnityEvent drops the previous mode's listener, so a hit never
            // runs both Explo and doHeal.
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent = null;
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent = new UnityEvent();
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent.AddListener(Explo);
            // Attack hits deal 400 damage, while Heal hits deal 250 and also heal the wielder.
            weapon.GetComponentInChildren<CollisionWeapon>().damage = 400;


        }

        if (mode == Mode.Heal)
        {
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent = null;
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent = new UnityEvent();
            weapon.GetComponentInChildren<CollisionWeapon>().dealDamageEvent.AddListener(doHeal);
            weapon.GetComponentInChildren<CollisionWeapon>().damage = 250;

        }
    }

    public void CheckMat()
    {
        if (mode == Mode.Attack)
        {
            // The materials getter returns an array, so the whole array is assigned back. The
            // renderer under the fourth child must have at least three materials; only slot 1 is
            // replaced.
            Material[] array = weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials;
            weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials = new Material[] { array[0], red, array[2] };
            Debug.Log(mode);
            Debug.Log(weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials[1]);
        }

        if (mode == Mode.Heal)
        {
            Material[] array = weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials;
            weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials = new Material[] { array[0], green, array[2] };
            Debug.Log(mode);
            Debug.Log(weapon.gameObject.transform.GetChild(3).GetComponentInChildren<MeshRenderer>().materials[1]);
        }
    }
    public void Explo()
    {
        // Triggers the explosion, then plays the particles under the explosion object's first two
        // children.
        weapon.transform.GetComponentInChildren<Explosion>().Explode();
        weapon.GetComponentInChildren<Explosion>().transform.GetChild(0).GetComponentInChildren<ParticleSystem>().Play();
        weapon.GetComponentInChildren<Explosion>().transform.GetChild(1).GetComponentInChildren<ParticleSystem>().Play();

    }

    public void doHeal()
    {
        // The pooled copy is only a template for AddEffectToTarget; it is destroyed once used.
        GameObject template = GameObject.Instantiate<GameObject>(Heal, MyPool.Pooler.transform);
        var effect = UnitEffectBase.AddEffectToTarget(unit.transform.gameObject, template.GetComponent<UnitEffectBase>());
        // When no effect is returned, a copy of the template is spawned at the unit and parented
        // to the hip's root. Its particle renderers are removed, so it shows nothing, and it is
        // tagged with the unit's team.
        if (effect == null)
        {
            GameObject spawned = GameObject.Instantiate<GameObject>(template, unit.data.hip.transform.root);
            spawned.transform.position = unit.transform.position;
            spawned.transform.rotation = Quaternion.LookRotation(unit.data.mainRig.position);
            foreach (var particleRenderer in spawned.GetComponentsInChildren<ParticleSystemRenderer>())
                Destroy(particleRenderer);
            effect = spawned.GetComponent<UnitEffectBase>();
            TeamHolder.AddTeamHolder(spawned, unit.gameObject);
        }
        // Whichever path produced the effect, it is run, turned toward the main rig's position and
        // pinged.
        effect.DoEffect();
        effect.transform.rotation = Quaternion.LookRotation(unit.data.mainRig.position);
        effect.Ping();
        Destroy(template);
    }
}
