/*
 * A combat move that throws stonePrefab through a RangeWeapon on its first child. In Start, it
 * copies CatapultRock's RangeWeapon onto that child, swaps in the stone as the projectile, ties
 * the weapon to the owning unit's data, clears its sound reference and adds a ShootPosition.
 * DoMove then fires that configured weapon at the enemy torso. Two nested components go on spawned
 * objects: DestorySelf replaces its object with a bundle effect on collision, and AddPos shifts
 * its object once on Start.
 */
using SLMA;
using UnityEngine;
using UnityEngine.Events;

public class StoneThrower : Move
{
    public GameObject stonePrefab;

    public override void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData)
    {
        // The direction goes from this transform toward the target, that is, from thrower to
        // enemy.
        transform.GetChild(0).gameObject.GetComponentInChildren<RangeWeapon>().Attack(base.transform.position, enemyTorso, (enemyTorso.position-base.transform.position).normalized, false);
    }

    private void Start()
    {
        // Everything DoMove needs on the child weapon is set up in these lines, so a DoMove call
        // before Start would fire an unconfigured weapon.
        s.AddCopiedComponent<RangeWeapon>(transform.GetChild(0).gameObject, ((GameObject)SLMALoader.SDic["weapons"]["CatapultRock"]).GetComponentInChildren<RangeWeapon>());
        transform.GetChild(0).gameObject.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = stonePrefab;
        transform.GetChild(0).gameObject.GetComponentInChildren<RangeWeapon>().connectedData = GetComponentInParent<Landfall.TABS.Unit>().data;
        transform.GetChild(0).gameObject.GetComponentInChildren<RangeWeapon>().SoundRef = "";
        transform.GetChild(0).gameObject.AddComponent<ShootPosition>();
    }

    public class DestorySelf : MonoBehaviour
    {
        private void Start()
        {
            // A CollisionEvent must exist in the children, or Start throws when adding the
            // listener.
            GetComponentInChildren<CollisionEvent>().collisionEvent.AddListener(()=> Destroys());
        }

        public void Destroys()
        {
            // The effect is a named prefab from the "Mod" bundle, placed at this object's position
            // with no rotation and no parent.
            var obj = GameObject.Instantiate(AlnoLio.UManager.mod.GetAssetBundle("Mod").LoadAsset<GameObject>("E攻击效果 - 副本"), transform.position, Quaternion.identity, null);
            // The spawned effect gets the same team as the TeamHolder found in this object's
            // children.
            obj.AddComponent<TeamHolder>().team = GetComponentInChildren<TeamHolder>().team;
            GameObject.Destroy(this.gameObject);
        }
    }

    public class AddPos : MonoBehaviour
    {
        public Vector3 vector3;
        public void Start()
        {
            // The offset is added in world space, and rotation is reset, only once when the
            // component starts.
            transform.position = transform.position + vector3;
            transform.rotation = Quaternion.identity;
        }
    }
}
