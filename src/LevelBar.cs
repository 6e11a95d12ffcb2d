using UnityEngine;

/// <summary>
/// Savings, experience towards the next rank, and the rank, on the match HUD.
/// </summary>
public class LevelBar : MonoBehaviour
{
	public ProgressBar bar;
	public SpriteText savingsText;
	public SpriteText rankText;

	public int savingsAmount;
	public int currentExperience;
	public int maxExperience;
	public int rankId;

	void Update()
	{
		savingsText.Text = "$" + savingsAmount.ToString("#,0");
		rankText.Text = Ranks.getRankName(rankId) + " (" + rankId + ")";
		bar.SetPercentage(maxExperience > 0 ? (float)currentExperience / maxExperience : 0);
	}
}
