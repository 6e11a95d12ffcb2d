using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One group of trees. A group holds either prefab trees or emitter particles, and its first entry
/// decides which.
/// </summary>
public class MoveTreesC : MonoBehaviour {
	//-------------------------------------------------------------
	//---- Appearance of trees by cloud ---------------------------
	//-------------------------------------------------------------
	//World position of a tree of the environment
	public class TreeInfo {
		public Vector3 position;
		public int type;		//Indicates the type of tree that is going to be used, -1 = debug tree
		public float size;		//Attribute of the particle
		public GameObject gameObject;	//Unity Engine GameObject of the instantiated tree
		public Particle particle;
	}

	private float timeIntervalLeft;
	public float timeInterval = 5f;
	
	private List<TreeInfo> positions = new List<TreeInfo>();

	public List<TreeInfo> getTreesInfo() {
		return positions;
	}

	private Transform airplane;

	private bool disabledOnDistance;
	private static Transform screenCamera;

	private bool speedTesting;

	void Awake(){
		//For accelerating the loading of the game
		timeIntervalLeft = 2.0f;
	}

	void Start () {
		// Without a "BaseGame" object, airplane and screenCamera stay unset, so checkDistance and
		// isTerrainVisible require one.
		speedTesting = GameObject.Find("BaseGame") == null;
		
		if (!speedTesting){
			// Load into airplane only one time. Improve performance.
			airplane = GameObject.Find("airplane").transform;
			screenCamera = Camera.main.transform;
			timeIntervalLeft = 2.0f;
		}
	}
	
	private bool isTerrainVisible(){
		// More than 60 degrees from straight up means the camera points less than 30 degrees above
		// the horizon.
		if (Mathf.Abs(Vector3.Angle(screenCamera.forward,Vector3.up)) > 60) {
			return true;
		}
		return false;
	}

	public void checkDistance() {
		//They don't need to be rendering each time. Improve performance.
		if (!QualityManager.Instance.qualityLevel.trees || QualityManager.Instance.qualityLevel.terrain == QualityManager.TerrainType.Super ||sqrDis (transform.position, airplane.position) > 5000 * 1000) {
			disabledOnDistance = true;
		} else {
			disabledOnDistance = false;
		}
	}
	
	private float sqrDis(Vector3 a, Vector3 b) {
		float x = a.x-b.x;
		float y = a.y-b.y;
		float z = a.z-b.z;
		
		return x*x+y*y+z*z;
	}
	
	public void AddAndEmit(GameObject[] trees, TreeInfo info){
		// Find the raycast hit on the terrain
		RaycastHit hit;

		// Only the first hit below counts, and a tree whose first hit isn't terrain is dropped.
		// Its position is snapped later.
		if (Physics.Raycast (info.position + Vector3.up*2000, -Vector3.up, out hit)) {
			GameObject gameObject = hit.collider.gameObject;
			if (gameObject.tag == "terrain" ){
				positions.Add(info);
				//test to see if tree is the particle
				if (info.type == -1){
					// Raised by half its size so the particle's lower edge meets the ground.
					GetComponent<ParticleEmitter>().Emit(info.position+info.size*0.5f*Vector3.up,Vector3.zero,info.size,3.0f,Color.white);
				}else{
					GameObject obj = (GameObject)ObjectInstantiator.Instantiate(trees[info.type],info.position,Quaternion.EulerRotation(0f, Random.Range(0f,360f), 0f));
					obj.transform.parent = transform;
					info.gameObject = obj;
				}
			}
		}
	}
	
	private void CalculateTreePrefab(TreeInfo tree){
		// Find all raycast hits on the terrain
		RaycastHit[] hits = Physics.RaycastAll (tree.position + Vector3.up*2000, -Vector3.up, Mathf.Infinity);
		
		if (hits.Length > 0){
			for (int i = 0; i < hits.Length; i++){
				GameObject gameObject = hits[i].collider.gameObject;
				if (gameObject.tag == "terrain" ){
					tree.position = hits[i].point;
					// This needs gameObject set, which only prefab trees have.
					tree.gameObject.transform.position = tree.position;
				}
			}
		}
	}

	//The trees can be emitted by the particle emitter or by the method AddAndEmit used onstart
	public void EmitAndCalculate(GameObject[] trees){
		if (positions.Count > 0) {
			if (positions[0].type != -1){
				foreach (TreeInfo info in positions) {
					CalculateTreePrefab(info);
				}
			}else{
				CalculateParticle();
			}
		}	
	}

	public void CalculateParticle(){
		Particle[] particles = GetComponent<ParticleEmitter>().particles;
		List<Particle> newParticles = new List<Particle>();
		for (int i=0;i<particles.Length;i++){
			// Find all raycast hits on the terrain
			RaycastHit[] hits = Physics.RaycastAll (particles[i].position + Vector3.up*1000, -Vector3.up, Mathf.Infinity);
			
			if (hits.Length > 0){
				// The flag follows only the last hit in the array, so a particle stays only if
				// that hit is terrain. Particles with no hit are removed.
				bool delete_particle = false;
				for (int j = 0; j < hits.Length; j++){
					GameObject gameObject = hits[j].collider.gameObject;
					if (gameObject.tag == "terrain" ){
						particles[i].position = hits[j].point + particles[i].size*0.5f*Vector3.up;
						delete_particle = false;
					}else{
						delete_particle = true;
					}
				}
				if (delete_particle == false){
					newParticles.Add(particles[i]);
				}
			}
		}
		GetComponent<ParticleEmitter>().particles = newParticles.ToArray();
	}
}
