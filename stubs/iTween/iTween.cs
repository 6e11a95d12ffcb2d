// Stand-in for iTween and its path editor component: named paths of nodes and a point along them
// (a Catmull-Rom curve through the nodes, as the tween engine draws it).
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path.Length == 1) return path[0];
		int sections = path.Length - 1;
		float t = Mathf.Clamp01(percent) * sections;
		int i = Mathf.Min(Mathf.FloorToInt(t), sections - 1);
		float u = t - i;
		Vector3 a = path[Mathf.Max(i - 1, 0)], b = path[i], c = path[i + 1], d = path[Mathf.Min(i + 2, sections)];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}
}

public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();
	public string pathName = "";
	public List<Vector3> nodes = new List<Vector3>();

	void OnEnable() { paths[pathName.ToLower()] = this; }

	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath path;
		if (paths.TryGetValue(requestedName.ToLower(), out path) && path != null) return path.nodes.ToArray();
		Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
		return null;
	}
}
