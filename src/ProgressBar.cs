using UnityEngine;

public class ProgressBar : MonoBehaviour 
{	
	/* To-be-Assigned Variables */
	public enum Colors
	{
		Green,
		Red,
		OrangeBlue
	}		
	public Colors Color;
	public GameObject BgBarMiddle;
	public GameObject BgBarRight;
	public GameObject BgBarLeft;
	public GameObject BarMiddle;
	public GameObject BarRight;
	public GameObject BarLeft; 
	private Vector3 BarMiddleTotalScale;
	private Vector3 BarRightStartPosition;
	private float BarRightMovement;
	public TextMesh Text;
	
	public Sprite[] GreenSprites;
	public Sprite[] RedSprites;
	
	public bool ShowPercentage;
	
	/// <summary>
	/// The text stays hidden until SetText first runs.
	/// </summary>
	void Awake()
	{
		if(Text != null) Text.gameObject.SetActive(false);
		
		BarMiddleTotalScale = BarMiddle.transform.localScale;
		BarRightStartPosition = BarRight.transform.localPosition;

		// - 0.07f because otherwise, over a hundred, a gap show up between the middle and the right.
		// it means a 0.07f overlap in the middle, DISREGARDED here for visual purposes.
		BarRightMovement = Mathf.Abs(BarLeft.transform.localPosition.x - BarRight.transform.localPosition.x) - 0.07f;
	}
	
	/// <summary>
	/// Width is the whole bar including both end caps, in local units. The left background cap's
	/// width stands in for both caps.
	/// </summary>
	public void SetWidth(float width)
	{
		// from it remove the two edges
		width -= (BgBarLeft.GetComponent<Renderer>().bounds.size.x * 2);
		    
		// Rescales by the ratio of wanted to current rendered width, measured at the full scale so
		// that an empty bar has a width too. For example, rendered 2 wide at scale 1 with width 4
		// gives scale 2.
		BarMiddle.transform.localScale = BarMiddleTotalScale;
		BarMiddle.transform.localScale = new Vector3((width / BarMiddle.GetComponent<Renderer>().bounds.size.x) * BarMiddle.transform.localScale.x,
														BarMiddle.transform.localScale.y, BarMiddle.transform.localScale.z);
			
		BgBarMiddle.transform.localScale = new Vector3((width / BgBarMiddle.GetComponent<Renderer>().bounds.size.x) * BgBarMiddle.transform.localScale.x,
														BgBarMiddle.transform.localScale.y, BgBarMiddle.transform.localScale.z);
		
		//position based on width
		BarMiddle.transform.localPosition = new Vector3(-(width/2),
														BarMiddle.transform.localPosition.y,
														BarMiddle.transform.localPosition.z);
		
		BarLeft.transform.localPosition = BarMiddle.transform.localPosition - new Vector3(BarLeft.GetComponent<Renderer>().bounds.size.x / 2, 0, 0);
		BgBarLeft.transform.localPosition = BgBarMiddle.transform.localPosition - new Vector3((width / 2) + BgBarLeft.GetComponent<Renderer>().bounds.size.x / 2, 0, 0);
		
		BarRight.transform.localPosition = BarMiddle.transform.localPosition + new Vector3(
															BarMiddle.GetComponent<Renderer>().bounds.size.x + BarRight.GetComponent<Renderer>().bounds.size.x / 2, 0, 0);
		BgBarRight.transform.localPosition = BgBarMiddle.transform.localPosition + new Vector3((width / 2) + BgBarRight.GetComponent<Renderer>().bounds.size.x / 2, 0, 0);
				
		if(Text != null) Text.transform.localPosition = new Vector3(width/2, Text.transform.localPosition.y, Text.transform.localPosition.z);
		
		// Re-captured after layout so SetPercentage scales against the new width.
		BarMiddleTotalScale = BarMiddle.transform.localScale;
		BarRightStartPosition = BarRight.transform.localPosition;
		// - 0.07f because otherwise, over a hundred, a gap show up between the middle and the right.
		// it means a 0.07f overlap in the middle, DISREGARDED here for visual purposes.
		BarRightMovement = Mathf.Abs(BarLeft.transform.localPosition.x - BarRight.transform.localPosition.x) - 0.07f;
	}
	public void SetPercentage(float percentage)
	{
		if(BarMiddle == null || BarRight == null) return;
		percentage = percentage > 1? 1 : percentage;
		percentage = percentage < 0? 0 : percentage;
		
		BarMiddle.transform.localScale = new Vector3(BarMiddleTotalScale.x*percentage, BarMiddleTotalScale.y, BarMiddleTotalScale.z);
		// At 0 the right cap sits BarRightMovement left of its full position. With a movement of
		// 3, a value of 0.5 puts it 1.5 left.
		BarRight.transform.localPosition = new Vector3(BarRightStartPosition.x - BarRightMovement + BarRightMovement*percentage,
				BarRightStartPosition.y, 
				BarRightStartPosition.z);
		
		if (ShowPercentage){
			// Not rounded, so fractional values print all their digits.
			SetText((percentage*100) + "%");
		}
	}
	
	public void SetText(string text)
	{
		if(Text == null) return;
		if(!Text.gameObject.activeSelf) Text.gameObject.SetActive(true);
		Text.text = text;
	}
	
	public bool IsGreen() { return Color == Colors.Green; }
	public bool IsRed() { return Color == Colors.Red; }
	public bool IsOrangeBlue() { return Color == Colors.OrangeBlue; }
	
	private void GoColor(Colors color)
	{
		// Any colour but Red uses GreenSprites. The indexes are 0 bar middle, 1 bar caps, 2
		// background middle and 3 background caps, so each array needs at least four.
		Sprite[] sprites = color == Colors.Red? RedSprites : GreenSprites;
		BarMiddle.GetComponent<SpriteRenderer>().sprite = sprites[0];
		BarLeft.GetComponent<SpriteRenderer>().sprite = sprites[1];
		BarRight.GetComponent<SpriteRenderer>().sprite = sprites[1];
		
		// These child names must match exactly.
		transform.FindChild("BackgroundMiddle").GetComponent<SpriteRenderer>().sprite = sprites[2];
		transform.FindChild("BackgroundLeft").GetComponent<SpriteRenderer>().sprite = sprites[3];
		transform.FindChild("BackgroundRight").GetComponent<SpriteRenderer>().sprite = sprites[3];
	}
	
	public void GoGreen() {	GoColor(Colors.Green); Color = Colors.Green; }
	public void GoRed() { GoColor(Colors.Red); Color = Colors.Red; }
	/// <summary>
	/// Only the flag changes here; the sprites stay as they were.
	/// </summary>
	public void GoOrangeBlue() { Color = Colors.OrangeBlue; }
}
