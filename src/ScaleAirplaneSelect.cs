/*
 * Stretches the object horizontally so a layout sized for a 4:3 screen fits the current aspect
 * ratio. The size is rechecked every frame, except in Oculus mode.
 */
using UnityEngine;
public class ScaleAirplaneSelect: MonoBehaviour
{
	private float h;
	private float w;
	void Awake ()
	{
		h = Screen.height;
		w = Screen.width;
		if (!InputManager.isOculus)
		{
			// At 1920x1080 this gives 1.778 / 1.333, an x scale of about 1.33.
			transform.localScale = new Vector3(w / h / standardRatio, 1, 1);
		}
	}

	static float standardRatio = 4.0f/3.0f;

	void Update()
	{
		if (InputManager.isOculus)
			return;
		if (h != Screen.height || w != Screen.width)
		{
			h = Screen.height;
			w = Screen.width;
			transform.localScale = new Vector3(w / h / standardRatio, 1, 1);
		}
	}
}
