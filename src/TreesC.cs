/*
 * Reads a text resource of tree lines, groups them at each "emit" line and hands each group to one
 * MoveTreesC cloud, which drops every tree onto tagged terrain as a prefab or a particle. The
 * positions list holds the group being collected, while allPositions holds every accepted tree so
 * far so that exact duplicates are rejected; both are emptied when LoadTrees or New finishes. New
 * instead builds fresh clouds at random offsets and fills them from their own emitters, and
 * Reposition reloads the file and then has each cloud re-snap its trees.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class TreesC : MonoBehaviour {
	public Transform cloud;
	public int dist;
	public int amount;
	
	//Object tree to instantiate
	//This prefabs
	public GameObject[] trees;
	//Cloud tree used to appear the trees
	
	[SerializeField]
	private MoveTreesC[] clouds;

	private List<MoveTreesC.TreeInfo> positions = new List<MoveTreesC.TreeInfo>();
	private List<MoveTreesC.TreeInfo> allPositions = new List<MoveTreesC.TreeInfo>();

	public MoveTreesC[] getClouds() {
		return clouds;
	}

	/// <summary>
	/// Returns the centre of the current group's bounding box in x and z, with y left at 0; trees
	/// at x 10 and 30 give x 20. Callers only use it when the group is not empty.
	/// </summary>
	private Vector3 calculatePosition(){
		Vector3 v = Vector3.zero;
		float minX=float.MaxValue;
		float minY=float.MaxValue;
		float minZ=float.MaxValue;
		
		float maxX=float.MinValue;
		float maxY=float.MinValue;
		float maxZ=float.MinValue;
		foreach (MoveTreesC.TreeInfo info in positions) {
			minX = Mathf.Min(minX,info.position.x);
			minY = Mathf.Min(minY,info.position.y);
			minZ = Mathf.Min(minZ,info.position.z);
			
			maxX = Mathf.Max(maxX,info.position.x);
			maxY = Mathf.Max(maxY,info.position.y);
			maxZ = Mathf.Max(maxZ,info.position.z);

		}
		v.x = (minX + maxX) / 2.0f;
		v.z = (minZ + maxZ) / 2.0f;
		return v;
	}
	
	/// <summary>
	/// LoadTrees runs first so each cloud holds the file's trees before EmitAndCalculate snaps them
	/// to terrain.
	/// </summary>
	public void Reposition()
	{

		LoadTrees();
		
		for (int i = 0; i < clouds.Length; i++){
			if (clouds[i] != null){
				clouds[i].EmitAndCalculate(trees);
			}
		}
	}

	/// <summary>
	/// The cloud's particles and tree list are cleared first, so a reload replaces its trees
	/// instead of adding to them; clearing positions afterwards lets the next group start empty.
	/// </summary>
	private void EmitChunk(int i){
		if (positions.Count > 0) {
			clouds[i].GetComponent<ParticleEmitter>().ClearParticles();
			clouds[i].getTreesInfo().Clear();
			clouds[i].transform.position = calculatePosition();
			
			foreach (MoveTreesC.TreeInfo info in positions)  {
				clouds[i].AddAndEmit(trees,info);
			}
			Debug.Log("Generating chunk:" + i + " name:" + clouds[i].name + " total inside:" + positions.Count + " total in MoveTreesC:" + clouds[i].getTreesInfo().Count);
			positions.Clear();
		}
	}

	/// <summary>
	/// Vector3.Equals compares components exactly, so trees that differ by a tiny offset are both
	/// kept; the scan is linear over every accepted tree.
	/// </summary>
	private bool hasPosition(MoveTreesC.TreeInfo tree){
		foreach (MoveTreesC.TreeInfo info in allPositions) {
			if (info.position.Equals(tree.position)){
				Debug.LogError("yes it was repeteated:" + info.position + " tree:" + tree.position);
				return true;
			}
		}
		return false;
	}

	public void LoadTrees(){
		//Each line of "trees" is either "emit" or a tree: x y z size [type]
		TextAsset textFile = (TextAsset)Resources.Load("trees");
		string[] data = textFile.text.Split( new string[] { "\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
		int i = 0;
		// Starting at -1 makes the first "emit" only advance to group 0; for "emit, t1, t2, emit,
		// t3", t1 and t2 go to cloud 0 at the second emit and t3 to cloud 1 after the loop.
		int chunk = -1;
		foreach ( string file in data ) {
			string[] row = file.Split( new string[] { " "}, System.StringSplitOptions.RemoveEmptyEntries);
			if (row[0] == "emit"){
				//Starts emmiting, first time don't emit
				if (chunk > -1 && chunk < clouds.Length){
					EmitChunk(chunk);
				}
				chunk ++;
			}else{

				float size = float.Parse(row[3], CultureInfo.InvariantCulture);
				Vector3 position = new Vector3(float.Parse(row[0], CultureInfo.InvariantCulture), float.Parse(row[1], CultureInfo.InvariantCulture), float.Parse(row[2], CultureInfo.InvariantCulture));
				
				MoveTreesC.TreeInfo info = new MoveTreesC.TreeInfo();
				info.position = position;
				info.size = size;
				
				// Short-circuiting keeps row[4] from being read on four-field lines; missing or -1
				// types alternate 0 and 1 by the running line count i.
				if ((row.Length < 5) || (int.Parse(row[4]) == -1)) {
					//-1 is a debug particle
					info.type = i%2;
				}else{
					info.type = int.Parse(row[4]);
				}	
				
				i++;
				
				//Validation of duplicated wasted
				if (!hasPosition(info)){
					positions.Add(info);
					allPositions.Add(info);
				}
			}
		}

		//Emit last bulk of emit; with no "emit" line at all it is group 0
		if (positions.Count > 0 && chunk < clouds.Length) {
			EmitChunk(Mathf.Max(chunk, 0));
		}
		
		Debug.Log("Grand total:" + allPositions.Count);
        positions.Clear();
		allPositions.Clear();
		Debug.Log ("trees generated");
	}
	
	/// <summary>
	/// The group's old trees are removed from allPositions first so its fresh particles are not
	/// rejected as duplicates of itself; AddAndEmit keeps only particles above terrain.
	/// </summary>
	private void emitForMoveTrees(MoveTreesC group){
		int type = 0;
		group.GetComponent<ParticleEmitter>().ClearParticles();
		
		//Remove trees from the cache
		foreach (MoveTreesC.TreeInfo info in group.getTreesInfo()) {
			allPositions.Remove(info);
		}
		positions.Clear();
		group.getTreesInfo().Clear();
		group.GetComponent<ParticleEmitter>().Emit();
	
		foreach ( Particle p in group.GetComponent<ParticleEmitter>().particles ) {
			MoveTreesC.TreeInfo info = new MoveTreesC.TreeInfo();
			info.position = p.position;
			info.size = p.size;
			info.type = type%2;
			type++;
			
			if (!hasPosition(info)){
				positions.Add(info);
				allPositions.Add(info);
				
				group.AddAndEmit(trees,info);
			}
		}		
		group.EmitAndCalculate(trees);
	}
	
	public void New()
	{
		DeleteTrees();
		clouds = new MoveTreesC[amount];
		for (int i = 0; i < clouds.Length; i++){
			Transform t = (Transform)ObjectInstantiator.Instantiate(cloud,transform.position+new Vector3(Random.Range(-dist, dist),0.0f,Random.Range(-dist, dist)),transform.rotation);
			
			MoveTreesC script = (MoveTreesC)t.GetComponent("MoveTreesC");

			emitForMoveTrees(script);
			//I want 8 trees mini for each tree
			while (script.getTreesInfo().Count < 8){
				t.position = transform.position+new Vector3(Random.Range(-dist, dist),0.0f,Random.Range(-dist, dist));
				emitForMoveTrees(script);
			}
			t.parent = transform;
			clouds[i] = script;
			clouds[i].GetComponent<ParticleEmitter>().ClearParticles();
			positions.Clear();
		}	
		// allPositions is kept across the loop so trees of later clouds that exactly match earlier
		// ones are rejected.
		allPositions.Clear();
	}

	public void DeleteTrees(){
		for (int i = 0; i < clouds.Length; i++){
			if (clouds[i] != null){
				DestroyImmediate(clouds[i].gameObject);
			}
		}		
		clouds = new MoveTreesC[0];
		positions.Clear();
		allPositions.Clear();
	}

}
