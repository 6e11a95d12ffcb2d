/*
 * Handles a dropped bomb: each frame it casts a 5-unit ray straight down, and on a hit it spawns
 * the explosion, affects every collider within 4 units of the hit point, then destroys itself.
 * Objects tagged myself are reported to the camera holder. Others are reported through their
 * Colisionable, and carrier-tagged objects are damaged once per blast. Awake and ResetBomb fill an
 * empty playerId and parent the bomb under BaseGame. ResetBomb also hands the bomb to a
 * BombCamera, which OnDestroy notifies.
 */
using UnityEngine;




public class BombTrajectory : MonoBehaviour {

	public GameObject explosion;

	public SetScreen mycamara;

	public bool bombEnabled = true;

    public string ignoreCollision;

    public string playerId;

	public float damage = 1;

	public BombCamera bombCamera;
	

	private Vector3 oldPosition;
	

	
	void Awake() {


		mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>();


		

		oldPosition = transform.position;


		
		// Keeps any playerId already set; only a null or whitespace id is replaced, and only while
		// the SmartFox connection is up.
		if ((playerId == null) || (playerId.Trim() == string.Empty)) {


		if ((SmartFoxManager.IsInitialized()) && (SmartFoxManager.Connection.IsConnected)) {


		playerId = string.Empty + (SmartFoxManager.Connection.MySelf.Id);
		
		}
		}


		transform.parent = GameObject.Find("BaseGame").transform;
		
	}
	

	

    public void ResetBomb(BombCamera bombCamera){
    	if ((playerId == null) || (playerId.Trim() == string.Empty)) {


		if ((SmartFoxManager.IsInitialized()) && (SmartFoxManager.Connection.IsConnected)) {


		playerId = string.Empty + (SmartFoxManager.Connection.MySelf.Id);
		
		}
		}

    	this.bombCamera = bombCamera;
    	oldPosition = transform.position;
    	transform.parent = GameObject.Find("BaseGame").transform;
    	bombCamera.FollowBomb(this);
    }
	void OnDestroy() {
		if (bombCamera != null)
			bombCamera.Exploded(this);
	}

	
	
	void Update () {
		
		if (!bombEnabled) return;
		
		RaycastHit hit;
		
		// The ray starts at the previous frame's position, which advances only when nothing is
		// hit, so ground up to 5 units below it sets off the blast.
		if (Physics.Raycast(oldPosition, -Vector3.up, out hit, 5)) {
			
			GameObject copy = (GameObject) Instantiate(explosion, hit.point, Quaternion.identity);

			copy.transform.parent = transform.parent;

			if (SmartFoxManager.Instance.listenFX) copy.GetComponent<AudioSource>().Play();

			
			Collider[] cols = Physics.OverlapSphere(hit.point, 4);
			
			bool alreadyHitCarrier = false;

			for (int i = 0; i < cols.Length; i++) {
				
				Collider col = cols[i];
				if (col == null) continue;
				if (bombCamera != null)
					bombCamera.Exploded(this);
				
				
				Rigidbody rigidbody = col.GetComponent<Rigidbody>();

				if (!rigidbody && col.transform.parent) {

					rigidbody = col.transform.parent.GetComponent<Rigidbody>();
				}
				
				GameObject parent = col.gameObject;
				string tag = parent.tag;

				if (tag == "myself") {

					if (mycamara == null) mycamara = GameObject.Find("cameraHolder").GetComponent<SetScreen>();

					mycamara.gotBombed(hit.point, playerId);

				} else if (ignoreCollision == null || ignoreCollision == string.Empty ||
							(!tag.StartsWith("carrier") && ignoreCollision != tag)
							) {
							
							
								
							// Reached when ignoreCollision is empty, so every tag counts, or when
							// the tag neither starts with carrier nor equals ignoreCollision.
							Colisionable colisionable = null;


							if (tag.StartsWith("carrier") && rigidbody != null) {

									colisionable = (Colisionable) rigidbody.GetComponent (typeof(Colisionable));

							} else {

									colisionable = (Colisionable) parent.GetComponent (typeof(Colisionable));

							}

								if (colisionable != null) {

									if (tag.StartsWith("carrier")) {

										// Several colliders can belong to one carrier, so this
										// flag limits carrier damage to one gotBombed call per
										// explosion.
										if (!alreadyHitCarrier) {
										colisionable.gotBombed(playerId, damage);
										}

										alreadyHitCarrier = true;

									} else {

										colisionable.gotBombed(playerId, damage);

									}


									SmartFoxManager.Log("bomb hit floor by:" + playerId);

								}

				}

				// Tags enemy and carrier are never pushed; other rigidbodies get an upward-biased
				// impulse from the hit point within radius 10.
				if (rigidbody != null && tag != "enemy" && !tag.StartsWith("carrier")) {
					
						rigidbody.AddExplosionForce(5, hit.point, 10, 2, ForceMode.Impulse);

				}
				
			}
			
			
			Destroy(gameObject);
		} 

		else {
			oldPosition = transform.position;
		}
	}
	
}
