/*
 * Sets up the scene's GUI for either Oculus or a regular display in Awake, and offers static label
 * helpers that draw text with a black shadow or outline. Awake acts only when ovrCameraHolder is
 * assigned. On Oculus it adjusts the crosshair, raises render queues, switches to the Oculus GUI
 * holder, disables the render-texture cameras and moves GUI parts through GameManager.RelocateGUI;
 * otherwise it selects the regular holder. Start registers the first instance.
 */
using UnityEngine;

public class GUIInit : MonoBehaviour
{
	public static GUIInit instance;
	public GameObject[] materialsForRenderQueue;
	public Transform noOculusGuiHolder;
	public Transform oculusGuiHolder;
	public Transform guiCamera;
	public Transform panelsHolder;
	public Camera[] cameraRenderTextures;

	public Transform ovrCameraHolder;
	public Camera regularCamera;
	public Renderer oculusPlane;
	public GameObject controlsPopup;
	public GameObject[] cameras;
	public GameObject snapViewCamera;
	private static float standardRatio = 4.0f / 3.0f;
	public GameManager gameManager;

	private void Awake()
	{
		if(ovrCameraHolder != null)
		{
			if(InputManager.isOculus)
			{
				//enable the render queue in every gui element
				GameManager.Instance().ovrCrossHair.gameObject.SetActive(false);
				GameManager.Instance().ovrCrossHair.fixedDepth = 0.5f;
				GameManager.Instance().ovrCrossHair.transform.localScale = Vector3.one * 0.03f;
				GameManager.Instance().RelocateGUI(ovrCameraHolder, GameManager.Instance().ovrCamera.transform);
				// Every renderer under each listed object gets render queue 2950, inactive
				// renderers included, and the object's own renderer is then set again.
				for(int i = 0; i < materialsForRenderQueue.Length; i++)
				{
					foreach(Renderer r in materialsForRenderQueue[i].GetComponentsInChildren<Renderer>(true))
					{
						if(r.material != null)
						{
							r.material.renderQueue = 2950;
						}
					}
					Renderer r2 = materialsForRenderQueue[i].GetComponent<Renderer>();
					if(r2 != null)
					{
						r2.material.renderQueue = 2950;
					}
				}
				//change to Oculus Gui Holder
				GameManager.Instance().guiHolder = oculusGuiHolder;
				
				//disable render texture cameras
				foreach(Camera cam in cameraRenderTextures)
				{
					cam.gameObject.SetActive(false);
				}
				
				#region Relocate GUI
				GameManager.Instance().RelocateGUI(guiCamera);
				GameManager.Instance().RelocateGUI(GameManager.Instance().mmanager.transform);
				#endregion
				
				//don't show controls popup in multiplayer or to those who already played it
				if(!PlayerPrefs.HasKey("controlspopup") && !SmartFoxManager.IsMultiplayer)
				{
					controlsPopup.SetActive(true);
				}
			}
			else
			{
				GameManager.Instance().guiHolder = noOculusGuiHolder;
				GameManager.Instance().RelocateGUI(panelsHolder);
			}
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Only the first GUIInit to start becomes the shared instance; later ones leave it
		// unchanged.
		if(instance == null)
		{
			instance = this;
		}
		
		h = Screen.height;
		w = Screen.width;
	}
	
	float h;
	float w;

	// Update is called once per frame
	void Update () {
		if(InputManager.isOculus)
		{
			return;
		}
		if(h != Screen.height || w != Screen.width)
		{
			h = Screen.height;
			w = Screen.width;
		}
	}
	
	public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
	{
		Label(false, text, style, options);
	}
	
	/// <summary>
	/// Draws the text in black, then draws it once more in the style's own color on the same rect,
	/// so only the black edges show. With outline, four black copies sit one pixel left, right, up
	/// and down, and the rect returns to where it began. Without outline, one black copy sits one
	/// pixel down and right. Null or empty text only goes through GUILayout.Label, so the layout
	/// still reserves its slot.
	/// </summary>
	public static void Label(bool outline, string text, GUIStyle style, params GUILayoutOption[] options)
	{		
		if(!string.IsNullOrEmpty(text))
		{
			Color outlineColor = Color.black;
			
			// The caller's style object is changed here, so its color is put back before the final
			// draw.
			Color previous = style.normal.textColor;
			style.normal.textColor = outlineColor;
			GUILayout.Label(text, style, options);
			Rect rect = GUILayoutUtility.GetLastRect();
			if(outline)
			{
				//left
				rect.x -= 1;
				GUI.Label(rect, text, style);
				
				//right
				rect.x += 2;
				GUI.Label(rect, text, style);
				
				//up
				rect.x -= 1;
				rect.y -= 1;
				GUI.Label(rect, text, style);
				
				//down
				rect.y += 2;
				GUI.Label(rect, text, style);
				
				rect.y -= 1;
			}
			else
			{
				rect.x += 1;
				rect.y += 1;
				GUI.Label(rect, text, style);
				rect.y -= 1;
				rect.x -= 1;
			}
			style.normal.textColor = previous;

			GUI.Label(rect, text, style);
		}
		else
		{
			GUILayout.Label(text, style, options);
		}
    }
}
