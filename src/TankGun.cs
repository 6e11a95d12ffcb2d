/*
 * Spawns a tank shell: a muzzle flash 3 units ahead along the cannon and a TankBombTrajectory
 * projectile at pos facing dir. The projectile carries the shooter's id and damage, ignores
 * enemy-tagged hits, is launched by a force of 9000 × distance along dir, and is destroyed after
 * 120 seconds if still present.
 */
using UnityEngine;

public class TankGun : MonoBehaviour
{

    public Transform canon;
    public SetScreen mycamara;
    public GameObject tankBullet;
    public GameObject tankFireShot;
    /// <summary>
    /// Every layer except Enemy; Start sets it again.
    /// </summary>
    public int layermark = ~(1 << (int)UnityLayers.Enemy);
    public string playerName;
    public string id;

    void Start()
    {
        GameObject myCameraHolderGameObject = GameObject.Find("cameraHolder");
        if (myCameraHolderGameObject == null)
        {
            return;
        }
        mycamara = myCameraHolderGameObject.GetComponent<SetScreen>();
        layermark = ~(1 << (int)UnityLayers.Enemy);
    }

    public void Fire(Vector3 pos, Vector3 dir, string playerId,float distance, float damage)
    {
        Vector3 shotPos = canon.TransformPoint(0, 0, 3);
        GameObject shotFire = (GameObject)ObjectInstantiator.Instantiate(tankFireShot, shotPos, Quaternion.identity);
        GameObject b = (GameObject)ObjectInstantiator.Instantiate(tankBullet, pos, Quaternion.LookRotation(dir));
        TankBombTrajectory tankBull = b.GetComponent<TankBombTrajectory>();
        tankBull.GetComponent<Rigidbody>().isKinematic = false;
        tankBull.bombEnabled = true;
        tankBull.playerId = "" + playerId;
        tankBull.ignoreCollision = "enemy";
        tankBull.damage = damage;
        tankBull.GetComponent<Rigidbody>().MovePosition(pos);
        // dir is not normalised, so its length also scales the launch: a unit dir with distance 1
        // gives a force of 9000.
        tankBull.GetComponent<Rigidbody>().AddForce(dir * 9000 * distance);
        Destroy(b, 120.0F);
    }
}
