/*
 * Each frame, turns two child trail renderers on while the first child melee weapon is swinging
 * and off when it is not. Only the first renderer's state is checked, and writes happen only on a
 * change.
 */
using UnityEngine;

namespace AlnoLio
{
    public class WeaponTrail : MonoBehaviour
    {
        public void Update()
        {
            if (GetComponentInChildren<MeleeWeapon>().isSwinging)
            {
                if (!GetComponentInChildren<TrailRenderer>().emitting)
                { 
                    GetComponentInChildren<TrailRenderer>().emitting = true;
                    // Index 1 needs at least two TrailRenderers among the children, or this
                    // throws.
                    GetComponentsInChildren<TrailRenderer>()[1].emitting = true;
                    
                }
            }else if(GetComponentInChildren<TrailRenderer>().emitting)
            {
                GetComponentInChildren<TrailRenderer>().emitting = false;
                GetComponentsInChildren<TrailRenderer>()[1].emitting = false;
            }
        }
    }
}
