using UnityEngine;

/// <summary>
/// Repair and rearm at a friendly base during a match: the bar fills while the plane stands still
/// there, then the plane is repaired.
/// </summary>
public class RepairBar : MonoBehaviour
{
	public ProgressBar bar;
	public float seconds = 5;
	public bool reporting;

	private float progress;

	public void DoReporting()
	{
		if (reporting) return;
		reporting = true;
		progress = 0;
		bar.gameObject.SetActive(true);
		bar.SetPercentage(0);
	}

	public void StopReporting()
	{
		reporting = false;
		progress = 0;
		bar.gameObject.SetActive(false);
	}

	void Update()
	{
		if (!reporting) return;
		progress += Time.deltaTime / seconds;
		bar.SetPercentage(progress);
		if (progress >= 1)
		{
			StopReporting();
			GameManager.Instance().getSetScreen().movingAirplane.RepairAirplane(LanguageScript.Instance.getLanguage("Ok"));
		}
	}
}
