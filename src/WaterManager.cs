/*
 * Keeps one water prefab under this object, chosen by quality. OnEnable applies the current
 * setting, and EnableWater maps High, Medium, Low and any other value to four prefabs. Each enable
 * method returns early if its prefab is already loaded; otherwise it destroys the old water, loads
 * the new one and collects its box colliders. IsInsideWater tests positions against those
 * colliders.
 */
using UnityEngine;

public class WaterManager : MonoBehaviour
{
    GameObject instantiatedWater;
    BoxCollider[] boxColliders;

    /// <summary>
    /// Holds the resource name of the loaded water, so calling the same quality again does nothing.
    /// </summary>
    string waterEnabled;
    string fastWater = "preSimpleWater";
    string lowWater = "preAubergineWater";
    string mediumWater = "preOcean";
    string highWater = "preWater4";

   
    public void OnEnable()
    {
        EnableWater(QualityManager.Instance.qualityLevel.detailedWater);
    }

    public void EnableWater(QualityManager.WaterType water)
    {
        SmartFoxManager.DisplayMemoryUsage("SystemMemory:");
        switch (water)
        {
            case QualityManager.WaterType.High: enableDetailedWater();
                break;
            case QualityManager.WaterType.Medium: enableMediumWater();
                break;
            case QualityManager.WaterType.Low: enableLowWater();
                break;
			default: enableFastestWater();
				break; 
        }
    }

    public bool IsInsideWater(Vector3 pos)
    {
        // Before any water is loaded, or when the prefab has no box colliders, every position
        // counts as outside.
        if (boxColliders == null||boxColliders.Length==0)
			return false;
		for (int i = 0; i < boxColliders.Length; i++)
		{
		  
		 	// Tests against axis-aligned world bounds, so a rotated box collider covers a larger
		 	// region than its own shape.
		 	if(boxColliders[i].bounds.Contains (pos))
				return true;
		}
		return false;
    }

    #region qualities
	public void enableFastestWater()
    {
		if(waterEnabled==fastWater)	
			return;
        if (instantiatedWater != null)
        {
            // Colliders are cleared together with the old water so they are never tested after it
            // is destroyed.
            boxColliders = null;
            DestroyImmediate(instantiatedWater);
        }
		instantiatedWater =(GameObject)LoadFromCache(fastWater);
	    waterEnabled= fastWater;
        instantiatedWater.transform.parent = transform; 
        // Inactive children are included, so disabled water volumes still count in IsInsideWater.
        boxColliders = instantiatedWater.GetComponentsInChildren<BoxCollider>(true);
    }
	public void enableLowWater()
	{
	    if(waterEnabled==lowWater)	
			return;
	    if (instantiatedWater != null)
	    {
	        boxColliders = null;
	        DestroyImmediate(instantiatedWater);
	    }
	    instantiatedWater =(GameObject)LoadFromCache(lowWater);
	    waterEnabled= lowWater;
	    instantiatedWater.transform.parent = transform; 
	    boxColliders = instantiatedWater.GetComponentsInChildren<BoxCollider>(true);
	}

	public void enableMediumWater()
	{
		if(waterEnabled==mediumWater)	
			return;
	    if (instantiatedWater != null)
	    {
	        boxColliders = null;
	        DestroyImmediate(instantiatedWater);
	    }
		instantiatedWater= (GameObject)LoadFromCache(mediumWater);
	    waterEnabled=mediumWater;
	    instantiatedWater.transform.parent = transform; 
		// Only the medium prefab is started explicitly, after it has been parented.
		instantiatedWater.GetComponent<Ocean>().StartOcean();
	    boxColliders = instantiatedWater.GetComponentsInChildren<BoxCollider>(true);
	}
    public void enableDetailedWater()
    {
        if (waterEnabled == highWater)
			return;
        if (instantiatedWater != null)
        {
            boxColliders = null;
            DestroyImmediate(instantiatedWater);
        }

		instantiatedWater =(GameObject)LoadFromCache(highWater);
	    waterEnabled=highWater;
        instantiatedWater.transform.parent = transform;
        boxColliders = instantiatedWater.GetComponentsInChildren<BoxCollider>(true);
    }
    #endregion


	 /// <summary>
	 /// Same lookup order as before: Resources, then the main asset bundle by last path segment,
	 /// then the three "assetBund" folders. Null is returned after an error is logged.
	 /// </summary>
	 public Object LoadFromCache(string resource,System.Type t)
		{
				Object asset = Resources.Load (resource);
	
				if ((asset == null) && (SmartFoxManager.wwwMainAssetBundle != null)) {
		
						if (t == null) {
								asset = SmartFoxManager.wwwMainAssetBundle.LoadAsset (LastWord (resource));
						} else {
								asset = SmartFoxManager.wwwMainAssetBundle.LoadAsset (LastWord (resource), t);
						}
				}
	
				if (asset == null) {
						asset = Resources.Load ("assetBund/" + resource);
				}

				if (asset == null) {
						asset = Resources.Load ("assetBund/assetBund/" + resource);
				}
	
				if (asset == null) {
						asset = Resources.Load ("assetBund/assetBund/airplanes/" + resource);
				}
	
				if (asset == null) {
						Debug.LogError ("resource loading failed:"+resource);
				}
	
				return asset;
		}
	
		public Object LoadFromCache(string resource)
		{
				// Returns an instantiated copy. If no asset was found, Instantiate receives null
				// and throws.
				return Instantiate (LoadFromCache (resource,null));
		}

		private string LastWord (string path)
		{
				// Returns the text after the last slash, or the whole path if it has none.
				string[] words =path.Split ('/');
				return words [words.Length - 1];
		}  
}
