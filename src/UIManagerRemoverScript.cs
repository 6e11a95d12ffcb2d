/*
 * Destroys its own GameObject immediately in Awake, removing it and everything on it as the scene
 * loads.
 */
using UnityEngine;

public class UIManagerRemoverScript : MonoBehaviour
{
	void Awake ()
	{
	DestroyImmediate(gameObject);
	
	}
	

}
