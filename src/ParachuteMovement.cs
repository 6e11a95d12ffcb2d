/*
 * Drives a parachuting player: firing, hit reporting and a floating name label. SetEnemy stores
 * identity and label colour; after ActivateNetworkPlayer, Update scales and turns the label toward
 * the camera and hits go to the NetworkAirplane found in Start. Airplane-only members return zero
 * or do nothing.
 */
using UnityEngine;

public class ParachuteMovement : MonoBehaviour, Colisionable, EngineManager {


	public Transform oculusHead;
	public GameObject toppart;

	public Transform oculusHeadp 
	{
	  get { return oculusHead; }
	}

	private bool isfps;
	public bool isFPS 
	{
		get  {return isfps;}
		// Requires gun to be assigned; first-person mode fires at 0.4 power, otherwise at full
		// 1.0.
		set {
			isfps = value;
			if (isfps)
				gun.power = 0.4f;
			else
				gun.power = 1.0f;
		}
	}

	public float randomSpeed = 10.0f;
	public float randomTorque = 0.3f;
	public Transform aim;
	public Transform soldier;
	public Transform headTarget;
	public Transform parachute;
	
	private NetworkAirplane network;
	public AirplaneGun gun;

	public AudioSource[] audioSource ;
	
	public bool dualGun {
		get { return false; }
		set { }
	}

	public void FireBullet ()
	{
		if (SmartFoxManager.Instance.listenFX)
		{
			if (!audioSource[0].isPlaying)	
				audioSource[0].Play();
		}
	}

	public string playerName;
	public string id;
	public string getName()
	{
		return playerName;
	}
	
	public string getId()
	{
		return id;
	}
	
	
	public void FireBullet (Vector3 pos, Vector3 dir)
	{
		FireBullet ();
		// Identity goes onto the gun before Fire, so it matches this player at the moment of the
		// shot.
		gun.id = id;
		gun.playerName = playerName;
		gun.Fire(pos, dir);
	}

	public SpriteText playerLabel;


	public void DisplayAirplane(bool display)
	{
	}

	private Color fontColor = Color.blue;
	
	
	// Use this for initialization
	void Start () {	
		if (playerLabel != null)
		{
			playerLabel.gameObject.SetActive(false);
		}
		if(GameObject.Find ("airplane") != null)
		{
			network = (NetworkAirplane)GameObject.Find ("airplane").GetComponent (typeof(NetworkAirplane));
		}
	}
	
	public void SetEnemy(bool enemy, string clan, string playerName, string myId, int textureId)
	{
		fontColor = enemy ? Color.red : Color.blue;
		id = myId;
		this.playerName = playerName;
		playerLabel.Text = (clan == null ? playerName : clan+"\n"+playerName);
	}

	private bool networkPlayer;
	public void ActivateNetworkPlayer() 
	{
		networkPlayer = true;
		GetComponent<Rigidbody> ().useGravity = false;
		GetComponent<Rigidbody> ().isKinematic = false;
	}

	private Transform target;

	// Update is called once per frame
	void Update () {
		if (networkPlayer && playerLabel != null)
		{
			if (target == null)
				target = GameObject.Find ("cameraHolder").GetComponent<SetScreen>().transform;
			// Distance is clamped to 1–2000, so the scale below runs from 0.001 to 2; at 500 units
			// it is 1/100*50 = 0.5, growing with distance so the on-screen size stays about the
			// same.
			float distance = Mathf.Clamp((target.position- playerLabel.transform.position).magnitude, 1,2000);
			
			playerLabel.transform.localScale = Vector3.one/100*(distance/10.0f);
			// Forward points away from the camera holder, so the label stays turned toward it as
			// either moves.
			playerLabel.transform.rotation = Quaternion.LookRotation( playerLabel.transform.position - target.position);
			// Start hides the label, so this shader and colour setup runs once, on the first frame
			// after activation.
			if (!playerLabel.gameObject.activeSelf)
			{
				playerLabel.GetComponent<Renderer>().material.shader = Shader.Find ("Mine/Label Text"); 
				playerLabel.SetColor(fontColor);
				playerLabel.gameObject.SetActive (true);
			}
		}
	}
	
	public void gotHit(float power)
	{
		Debug.Log ("fps:"+isFPS+"parachute got hit with power:"+power);
		// Only remote players report hits; the report carries this player's id and no hit
		// location.
		if (!networkPlayer)
			return;
		network.EnemyFired(id, power, null);
	}
	
	public void gotHit(float power, string where)
	{
		Debug.Log ("fps:"+isFPS+"parachute got hit power:"+power +" with where:"+where);
		if (!networkPlayer)
			return;
		network.EnemyFired (id, power, where);
	}

	public void gotBombed (string byWho, float damage)
	{

	}

	public float GetMaxPower ()
	{
		return 0;
	}

	public float GetManeuver ()
	{
		return 0;
	}

	public int GunShoot ()
	{
		return 0;
	}
}
