/*
 * Spawns a muzzle effect and a physics-driven shell for each shot, gives the shell its damage and
 * the bomb camera, and pushes the firing body back with a recoil force. Start must run first so
 * the camera, network component and rigidbody are found on the object named "airplane".
 * FireWithNetwork fires locally and then passes the same shot to NetworkAirplane.FireTank.
 */
using UnityEngine;
using System.Collections.Generic;

public class TankGunTrajectory : MonoBehaviour, Weapon {
	private NetworkAirplane network;
	public SetScreen mycamara;
	public BombCamera bombCamera;
	public GameObject tankBullet;
	public GameObject tankFireShot;

	private Rigidbody tank;

	private int ayermark;
	private List<GameObject> targets=new List<GameObject>();
	public int power=3;

	public TankGunTrajectory()
	{
	}

	public int layermark {
		get {
			return ayermark;
		}
		set {
			ayermark = value;
		}
	}

	public void AddTarget(GameObject obj)
	{
		targets.Add(obj);
	}

	void Start()
	{
		mycamara=GameObject.Find("cameraHolder").GetComponent<SetScreen>();
		network=(NetworkAirplane)GameObject.Find("airplane").GetComponent(typeof(NetworkAirplane));
		bombCamera=((MovingAirplane)GameObject.Find("airplane").GetComponent(typeof(MovingAirplane))).bombCamera;
		tank=network.GetComponent<Rigidbody>();
	}

	public void FireWithNetwork(Vector3 pos,Vector3 dir,int layer,float distance,float damage)
	{
		Fire(pos,dir,layer,distance,damage);
		network.FireTank(pos,dir,distance,damage);
	}

	public void Fire(Vector3 pos, Vector3 dir,int layer,float distance,float damage)
	{
		GameObject newFireShot=(GameObject)ObjectInstantiator.Instantiate(tankFireShot, pos, Quaternion.identity);
		// The shell is rotated to face along dir, the same direction the launch force pushes it.
		GameObject newBomb=(GameObject)Instantiate(tankBullet, pos, Quaternion.LookRotation(dir));


		TankBombTrajectory bull=newBomb.GetComponent<TankBombTrajectory>();		
		bull.ResetBomb(bombCamera);
		bull.damage=damage;
		// A shell that is never removed by other code is destroyed after 120 seconds.
		Destroy(newBomb,120);
		newBomb.GetComponent<Rigidbody>().MovePosition(pos);
		// Launch force grows linearly with distance: distance 1 gives dir times 9000, and distance
		// 2 gives 18000. The length of dir scales it too, so a dir that is not normalised changes
		// the speed.
		newBomb.GetComponent<Rigidbody>().AddForce(dir* 9000 * distance);


		// Looks the rigidbody up again when Start has not run yet or the cached body was
		// destroyed, which Unity's null check also reports as null.
		if(tank==null)
		{
			tank=GameObject.Find("airplane").GetComponent<Rigidbody>();
		}

		if(tank!=null)
		{
			// Recoil points opposite the shot and has a fixed size that does not depend on
			// distance or damage.
			tank.AddForce(dir * -25000);
		}

	}
}
