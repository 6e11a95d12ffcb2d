/*
 * Shows a cached texture as a full-screen GUITexture and fits it again whenever the screen size
 * differs from the size it last used. In Oculus mode it disables this object's camera and shows
 * the replacement object instead of the texture.
 */
using UnityEngine;

public class GUIBackground : MonoBehaviour {
	

	public string resourcePath;
	public GameObject oculusReplacement;
	
	private float w,h;
	private Texture2D texture;
	private GUITexture myguitexture;
	public bool reposition = true;	
	
	void Update() {

		// w and h are set only in transposeTransform and zeroed in OnDisable, so a resize, or the
		// first frame after being enabled again, triggers a refresh.
		if (w != Screen.width || h != Screen.height)
		{
			ShowMainMessage();
		}
		
	}

	void OnDisable()
	{
		w = 0;
		h = 0;

		if (myguitexture != null) {
			myguitexture.texture = null;
		}


		texture=null;

		if (InputManager.isOculus && oculusReplacement != null && oculusReplacement.activeSelf) {			
			oculusReplacement.SetActive(false);
		}
	}

	
	private void transposeTransform(GUITexture change) {

		if (change == null) return;
		
		w = (InputManager.isOculus)?SmartFoxManager.OCULUSWIDTH:Screen.width;
		h =  (InputManager.isOculus)?SmartFoxManager.OCULUSHEIGHT:Screen.height;

		// Scales a 480x320 layout to the screen. At 960x640 both factors are 2, which gives an
		// inset at (-480, -320) of size 961x641.
		if(reposition) {
			float factorW = Screen.width/480f;
			float factorH = Screen.height/320f;
			change.pixelInset=new Rect(-240*factorW,-160*factorH,w+1,h+1);
		}else{
			change.pixelInset=new Rect(0,0,w+1,h+1);
		}
	}
		
	public void ShowMainMessage() {	
		if(InputManager.isOculus) {
			if(GetComponent<Camera> ()!=null){
					GetComponent<Camera> ().enabled=false;
			}
			if(oculusReplacement != null && !oculusReplacement.activeSelf) {				
				oculusReplacement.SetActive(true);
			}
			return;
		} else {
			if(oculusReplacement != null && oculusReplacement.activeSelf) {
				oculusReplacement.SetActive(false);
			}
		}

		// Loads the texture only once and reuses it until OnDisable drops the reference.
		if ( texture == null ) {
			texture = (Texture2D)GameManager.Instance().LoadFromCache(resourcePath);
		}
		
		myguitexture = GetComponent<GUITexture>( );
		
		if ( myguitexture != null ) {
			myguitexture.texture = texture;
		}
		
		transposeTransform(myguitexture);
		
		
	}

}
