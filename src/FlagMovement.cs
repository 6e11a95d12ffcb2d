using UnityEngine;

/// <summary>
/// Waves the flag by shifting every vertex's z each frame from its rest position.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class FlagMovement : MonoBehaviour {

	/**
	 * Wave Settings
	 *
	 * Set speed to define how fast the wave moves
	 * Set globalScale to squeeze the wave on the vertices
	 **/
	public float speed = 1.0F;
	/// <summary>
	/// Multiplies vertex coordinates in the sine phase, so larger values give shorter waves across
	/// the mesh.
	/// </summary>
	public int globalScale = 20;

	public float scaleX = 0.01F;
	public float scaleY = 0.01F;
	public float scaleZ = 0.02F;

	public bool randomize = false;
	
	
	public bool waveX = true;
	public bool waveY = true;
	public bool waveZ = true;

	Mesh mesh;
	Vector3[] baseHeight;
	Vector3[] vertices;

	// Use this for initialization
	void Start ()
	{
		// Accessing .mesh gives this renderer its own mesh instance, so flags wave independently.
		mesh = GetComponent<MeshFilter>().mesh;

		baseHeight = mesh.vertices;
		vertices = new Vector3[baseHeight.Length];
	}

	// Update is called once per frame
	void Update ()
	{
		for (int i=0;i<vertices.Length;i++ ) {
			Vector3 vertex = baseHeight[i];
			
			// Only z is offset, by at most scaleZ; scaleX, scaleY, randomize and the wave flags
			// are not read here.
			vertex.z += Mathf.Sin(Time.time * speed + vertex.x * globalScale + vertex.y * globalScale + vertex.z * globalScale) * scaleZ;
			
			vertices[i] = vertex;
		}
		mesh.vertices = vertices;
		// Normals are recomputed every frame so lighting follows the moved surface.
		mesh.RecalculateNormals();
	}
}
