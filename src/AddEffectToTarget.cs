/*
 * Applies a prefab's unit effect to the unit that owns the targeted torso. A temporary copy of the
 * prefab supplies the UnitEffectBase that AddEffectToTarget receives. If that returns null, the
 * move spawns its own copy on the target and starts it. Either way, the effect is then turned and
 * pinged.
 */
using DM;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using SLMA;
using System;
using UnityEngine;

public class AddEffectToTarget : Move
{
    public GameObject effect;

    public override void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData)
    {
        var unit = enemyTorso.gameObject.GetComponentInParent<Unit>();
        // The prefab is first instantiated under the pool object so its UnitEffectBase component
        // can be passed to AddEffectToTarget; that copy is destroyed once used.
        var parObj = UnityEngine.Object.Instantiate(effect, SLMA.UPool.MyPool.Pooler.transform);

        var effectObj = UnitEffectBase.AddEffectToTarget(unit.transform.gameObject, parObj.GetComponent<UnitEffectBase>());
        // On null, the clone is made from the temporary copy rather than the prefab, and it is
        // parented to the target's root.
        if(effectObj == null)
        {
            var spawned = UnityEngine.Object.Instantiate(parObj, unit.transform.root);
            spawned.transform.position = unit.transform.position;
            spawned.transform.rotation = Quaternion.LookRotation(unit.data.mainRig.position);
            effectObj = spawned.GetComponent<UnitEffectBase>();
            // The team comes from this move's own root, which is the attacker, not from the
            // target.
            TeamHolder.AddTeamHolder(spawned, base.transform.root.gameObject);
            effectObj.DoEffect();
        }
        effectObj.transform.rotation = Quaternion.LookRotation(unit.data.mainRig.position);
        effectObj.Ping();
        // Both branches reach this point. A spawned clone is already independent of parObj, so
        // destroying the temporary copy leaves it intact.
        Destroy(parObj);
    }
}
