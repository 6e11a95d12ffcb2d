// Stand-in for the EZ GUI asset: the controls keep their text, values and wiring; a tap (OnInput) fires
// the control's method and delegates, and a panel manager shows one panel at a time. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, DRAG }
	public bool isTap;
	public INPUT_EVENT evt;
}

public interface IUIObject
{
	object Data { get; set; }
}

public interface IKeyFocusable
{
	string Content { get; }
	/// <summary>Enter pressed: the text is committed.</summary>
	void Commit();
}

public interface IUIListObject : IUIObject
{
	GameObject gameObject { get; }
}

/// <summary>
/// In this stub it only stores text and colour; EZ GUI's SpriteText builds and draws a text mesh.
/// </summary>
public class SpriteText : MonoBehaviour
{
	public string text = "";
	public bool multiline = true;
	public Color color = Color.white;
	public Camera renderCamera;
	public string Text { get { return text; } set { text = value ?? ""; } }
	public Color Color { get { return color; } set { color = value; } }
	public void SetColor(Color c) { color = c; }
	public void SetCamera(Camera c) { renderCamera = c; }
}

public class PackedSprite : MonoBehaviour
{
	public float width = 1, height = 1;
	public Color color = Color.white;
	public Vector2 PixelSize = new Vector2(64, 64);
	public Camera RenderCamera { get; set; }
}

public class AutoSpriteControlBase : MonoBehaviour, IUIObject
{
	public SpriteText spriteText;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public string text = "";
	public Color color = Color.white;
	EZValueChangedDelegate changed;

	public object Data { get; set; }
	public virtual string Text
	{
		get { return text; }
		set { text = value ?? ""; if (spriteText != null) spriteText.Text = text; }
	}
	public Color Color { get { return color; } set { color = value; } }
	public void AddValueChangedDelegate(EZValueChangedDelegate d) { changed += d; }

	/// <summary>A tap fires the wired method and the value-changed delegates.</summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP || !enabled || !gameObject.activeInHierarchy) return;
		Tapped();
		if (scriptWithMethodToInvoke != null && methodToInvoke != "") scriptWithMethodToInvoke.SendMessage(methodToInvoke, SendMessageOptions.DontRequireReceiver);
		if (changed != null) changed(this);
	}
	protected virtual void Tapped() { }
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }
	public CONTROL_STATE controlState;
	public void SetControlState(CONTROL_STATE s) { controlState = s; }
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public int stateCount = 2;
	public int StateNum { get; private set; }
	public void SetToggleState(int s) { StateNum = s; }
	protected override void Tapped() { StateNum = (StateNum + 1) % stateCount; }
}

public class UISlider : AutoSpriteControlBase
{
	float value;
	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }
}

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate void FocusDelegate(UITextField field);
	public bool customKeyboard, resetUponLoading, hideInput;
	EZKeyboardCommitDelegate commit;
	FocusDelegate focus;

	public string Content { get { return Text; } }
	public bool HasFocus() { return UIManager.instance.FocusObject == (IUIObject)this; }
	public void SetCommitDelegate(EZKeyboardCommitDelegate d) { commit = d; }
	public void AddCommitDelegate(EZKeyboardCommitDelegate d) { commit += d; }
	public void RemoveCommitDelegate(EZKeyboardCommitDelegate d) { commit -= d; }
	public void AddFocusDelegate(FocusDelegate d) { focus += d; }
	public void RemoveFocusDelegate(FocusDelegate d) { focus -= d; }
	public void Commit() { if (commit != null) commit(this); }
	protected override void Tapped() { UIManager.instance.FocusObject = this; if (focus != null) focus(this); }
}

/// <summary>The row holder of a scroll list prefab.</summary>
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	public object Data { get; set; }
}

public class UIScrollList : MonoBehaviour
{
	readonly List<IUIListObject> items = new List<IUIListObject>();
	public int Count { get { return items.Count; } }
	public IUIListObject GetItem(int i) { return items[i]; }
	public IUIListObject CreateItem(GameObject prefab) { return CreateItem(prefab, items.Count, false); }
	/// <summary>
	/// In this stub, smooth is ignored and the item is placed at once; an index past the end
	/// appends it.
	/// </summary>
	public IUIListObject CreateItem(GameObject prefab, int index, bool smooth)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.parent = transform;
		go.SetActive(true);
		IUIListObject item = go.GetComponent<IUIListObject>();
		items.Insert(Mathf.Min(index, items.Count), item);
		return item;
	}
	public void AddItem(IUIListObject item) { items.Add(item); item.gameObject.transform.parent = transform; }
	/// <summary>
	/// doEasing is ignored here and the item is removed at once, whereas EZ GUI can ease the list
	/// closed.
	/// </summary>
	public void RemoveItem(IUIListObject item, bool destroy, bool doEasing)
	{
		items.Remove(item);
		if (destroy) Destroy(item.gameObject);
	}
	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in items.ToList()) RemoveItem(item, destroy, false);
	}
	/// <summary>
	/// This stub's body is empty; EZ GUI's UIScrollList lays its items out again here.
	/// </summary>
	public void RepositionItems() { }
}

/// <summary>Shows one of its child panels at a time.</summary>
public class UIPanelManager : MonoBehaviour
{
	public void BringIn(string panelName)
	{
		foreach (Transform panel in transform) panel.gameObject.SetActive(panel.name == panelName);
	}
}

public class EZCameraSettings
{
	public Camera camera;
}

public class UIManager : MonoBehaviour
{
	static UIManager current;
	public static UIManager instance
	{
		get
		{
			if (current == null) current = FindObjectOfType<UIManager>() ?? new GameObject("UIManager").AddComponent<UIManager>();
			return current;
		}
	}
	public IUIObject FocusObject { get; set; }
	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];
	public Camera rayCamera;
	public Transform raycastingTransform { get; set; }
}
