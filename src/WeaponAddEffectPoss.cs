/*
 * A collision effect that, with a chance of poss percent, gives the hit unit an effect of
 * EffectPrefab's concrete type. If the unit already carries that type, the existing effect is
 * pinged instead of a second copy being added. Hits on teammates can be skipped.
 */
using System;
using DM;
using Landfall.TABS;
using UnityEngine;

public class WeaponAddEffectPoss: CollisionWeaponEffect
{
	public UnitEffectBase EffectPrefab;
	/// <summary>
	/// Compared against a roll from 0 to 100. For example, 25 passes roughly a quarter of hits, 0
	/// never passes, and values above 100 always pass.
	/// </summary>
	public float poss ;
	public bool ignoreTeamMates;

	public override void DoEffect(Transform hitTransform, Collision hit)
	{
		if (ignoreTeamMates)
		{
			var attackerUnit = transform.root.GetComponent<Unit>();
			var hitUnit = hitTransform.root.GetComponent<Unit>();
			// Hits are skipped only when both roots have a Unit and the teams match. Hits on
			// objects without a Unit still go through.
			if (attackerUnit && hitUnit && attackerUnit.Team == hitUnit.Team)
				return;
		}
		Type effectType = EffectPrefab.GetType(); // Get the type of the specific effect (Burnt, Wet, etc.)

		if (UnityEngine.Random.Range(0f, 100f) < poss)
		{
			// The lookup covers every child of the hit root and matches the exact runtime type, so
			// a different effect type does not block adding this one.
			UnitEffectBase effectobj = hitTransform.root.GetComponentInChildren(effectType) as UnitEffectBase;
			if (effectobj == null)
			{
				GameObject effect = UnityEngine.Object.Instantiate(EffectPrefab.gameObject, hitTransform.root);
				effect.transform.position = hitTransform.root.position;
				effect.GetComponent<UnitEffectBase>().DoEffect();
				
			}
            else
			effectobj.Ping(); 	
		}
	}
}
