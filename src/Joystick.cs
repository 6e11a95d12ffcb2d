using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Virtual joystick or touch pad drawn with an EZ GUI PackedSprite. Touches and the left mouse
/// button both drive it, and each frame it writes an axis value into position, roughly -1..1 per
/// axis.
/// </summary>
public class Joystick : MonoBehaviour {
		
		//---------------------------------------------------
		// Reference to the camera that is rendering the joystick
		//---------------------------------------------------
		public Camera myCamera;
		
		private class Boundary {
				public Vector2 min = Vector2.zero;
				public Vector2 max = Vector2.zero;
		}
		
		/// <summary>
		/// Wraps either a real Touch or the mouse, so the update loop can treat both the same way.
		/// </summary>
		private class GenericTouch {
				private Touch touch;
				private bool fromMouse = true;
				
				public GenericTouch() {
				}
				
				public GenericTouch(Touch t) {
						touch = t;
						fromMouse = false;
				}
				
				public Vector2 position {
						get {
								if (fromMouse) {
										return(Vector2)Input.mousePosition;
								} else {
										return touch.position;
								}
						}
				}
				
				public int fingerId {
						get {
								if (fromMouse) {
										// The mouse always reports finger id 1, so on devices
										// without touches it latches like a single finger.
										return 1;
								} else {
										return touch.fingerId;
								}
						}
				}
				
				/// <summary>
				/// For the mouse this returns the phase of a default Touch struct, so the Ended and
				/// Canceled check never fires from it. The mouse releases through touchCount
				/// dropping to zero.
				/// </summary>
				public TouchPhase phase {
						get {
								return touch.phase;
						}
				}
				
				public int tapCount {
						get {
								if (fromMouse) {
										return 1;
								} else {
										return touch.tapCount;
								}
						}
				}
				
				/// <summary>
				/// When there are no real touches, any index gives the mouse wrapper. This relies
				/// on touchCount being 1 only while button 0 is held.
				/// </summary>
				public static GenericTouch GetTouch(int i) {
						if (Input.touchCount > 0) {
								return new GenericTouch(Input.GetTouch(i));
						} else {
								return new GenericTouch();
						}
				}
				
				public static int touchCount {
						get {
								if (Input.touchCount > 0) {
										return Input.touchCount;
								} else {
										return Input.GetMouseButton(0) ? 1 : 0;
								}
						}
				}
		}
		
		//---------------------------------------------------
		// List of all enabled inline joysticks in the
		// currently active scene.
		public static Joystick[] joysticks;
		public bool enumeratedJoysticks = false;
		/// <summary>
		/// Deactivating the object and clearing enumeratedJoysticks makes the joystick list get
		/// rebuilt the next time any joystick updates.
		/// </summary>
		public void OnDisable() {
				gameObject.SetActive(false);
				this.enumeratedJoysticks = false; 
				ResetJoystick();
		}
		
		public bool touchPad = false;
		public bool worksLikeTouchPad = false;
		public Rect touchZone;
		public Vector2 deadZone = Vector2.zero;
		public bool normalize = false; //normalize joystick output
		public Vector2 position;
		public int tapCount;
		float tapTimeWindow = 0f;
	
		Vector2 fingerDownPos;
		
		private const float tapTimeDelta = 0.3f; //time in seconds
		private int lastFingerId = -1;
		PackedSprite gui;
		Rect defaultRect;
		Boundary guiBoundary = new Boundary();
		Vector2 guiTouchOffset;
		Vector2 guiCenter;
		Vector3 buttonLocation = Vector3.zero;
		Vector3 defaultPos;
		public void Start() {			
				if (myCamera == null || gui == null) {
						InitJoystick();
				}
		}
		
		/// <summary>
		/// Returns false while the sprite size is not yet known (infinite) or no UI camera renders
		/// this layer. Update keeps retrying until it returns true.
		/// </summary>
		private bool InitJoystick() {
				this.gui = GetComponent<PackedSprite>();
				Vector2 sImageSize = gui.PixelSize;
				if (Single.IsInfinity(sImageSize.x)) {
						gui = null;
						return false;
				}
				if (myCamera == null && gui != null) {
						myCamera = gui.RenderCamera;
				}
				if (myCamera == null) {
						foreach (EZCameraSettings c in UIManager.instance.uiCameras) {
								// The first active UI camera that renders this layer.
								if (myCamera == null && c.camera.gameObject.activeSelf && (c.camera.cullingMask & (1 << gameObject.layer)) != 0) {
										gui.RenderCamera = c.camera;
										myCamera = c.camera;
								}
						}
						if (myCamera == null) {
								return false;
						}
				}
				
				defaultPos = gui.transform.position;
				buttonLocation = myCamera.WorldToScreenPoint(defaultPos);
				defaultRect = new Rect(buttonLocation.x, buttonLocation.y, sImageSize.x, sImageSize.y);
				
				if (this.touchPad) {
						//If a texture has been assigned, then use the rect ferom the gui as the touchZone
						if (gui != null) {
								//Pad rect
								touchZone = defaultRect;
						}
				} else {
						//Joystick:
						//Pad rect
						
						if (this.worksLikeTouchPad) {
								// The touch pad zone is three sprite sizes wide and high, centred
								// on the sprite. For example, a 100x100 sprite at (200,300) gives
								// a zone of (100,200) by 300x300.
								touchZone = new Rect(buttonLocation.x - sImageSize.x, buttonLocation.y - sImageSize.y, sImageSize.x * 3, sImageSize.y * 3);
						}
						
						//store the default location of the pad for referene
						guiTouchOffset.x = defaultRect.width * 0.5f;
						guiTouchOffset.y = defaultRect.height * 0.5f;
						
						//The center of the joystick
						this.guiCenter.x = defaultRect.x + defaultRect.width * 0.5f;
						this.guiCenter.y = defaultRect.y + defaultRect.height * 0.5f;
						
						//Determine the available movement space
						guiBoundary.min.x = defaultRect.x - defaultRect.width;
						guiBoundary.max.x = defaultRect.x + defaultRect.width;
						guiBoundary.min.y = defaultRect.y - defaultRect.height;
						guiBoundary.max.y = defaultRect.y + defaultRect.height;
				}
				return true;
		}
		
		public void ResetJoystick() {
				
				if (gui != null) {
						gui.transform.position = this.defaultPos;
				}
				
				//release the finger control
				lastFingerId = -1;
				this.position = Vector2.zero;
				this.fingerDownPos = Vector2.zero;
				
				//disable gui 
				if (gui != null && this.touchPad) {
						Color sColor = gui.color;
						// Near-transparent rather than hidden, so the pad stays as a faint hint.
						// Touching it raises alpha to 0.2.
						sColor.a = 0.025f;
						gui.color = sColor;
				
				}
				
		}
		
		public bool IsFingerDown() {
				return(lastFingerId != -1);
		}
		
		/// <summary>
		/// Called by another joystick that has just taken this finger, so one finger never drives
		/// two joysticks at once.
		/// </summary>
		public void LatchedFinger(int fingerId) {
				//if another joystick has latched this finger, then we must release it
				if (lastFingerId == fingerId) {
						ResetJoystick();
				}
		}
		
		public void Update() {
				// The static list is shared by all joysticks but rebuilt per instance on its first
				// update. Only joysticks enabled at that moment get latching messages.
				if (!enumeratedJoysticks) {
						//Collect all joysticks in the game, so we can relay finger latching messages
						Joystick[] sJoysticks = (Joystick[])FindObjectsOfType(typeof(Joystick));
						List<Joystick> sNewJoysticks = new List<Joystick>();
						foreach (Joystick j in sJoysticks) {
								if (j.enabled) {
										sNewJoysticks.Add(j);
								}
						}
						joysticks = sNewJoysticks.ToArray();
						enumeratedJoysticks = true;
				}
				
				if ((myCamera == null || gui == null) && !InitJoystick()) {
						return;
				}
				
				int sCount = GenericTouch.touchCount;
				
				// Adjust the tap time window while counting down
				if (tapTimeWindow > 0) {
						tapTimeWindow -= Time.deltaTime;
				} else {
						// Once the tap window has expired, the tap count falls back to zero every
						// frame.
						tapCount = 0;
				}			
				
				if (sCount == 0) {					
						this.ResetJoystick();
				} else {
						Rect sGuiRect = new Rect();
						if (!touchPad) {
								// For a plain joystick, only touches that start inside the default
								// rect are tested. Once a finger has latched, moves outside that
								// rect still steer through the lastFingerId check below.
								buttonLocation = myCamera.WorldToScreenPoint(gui.transform.position);
								sGuiRect = defaultRect;
						}
						
						for (int i = 0; i < sCount; i++) {
								GenericTouch sTouch = GenericTouch.GetTouch(i);
								
								
								
								Vector2 sPos = sTouch.position;
								
								Vector2 sFingerObjectLocation = sPos - guiTouchOffset;
								bool sTestFinger = false;
								
								if (touchPad) {
										if (touchZone.Contains(sPos)) {
												sTestFinger = true;
										}
								} else {
										if (sGuiRect.Contains(sPos)) {
												sTestFinger = true;
										}
								}
								if (sTestFinger) {
										// Runs for every frame in which an unlatched finger is
										// inside the zone. The same latched finger skips it, so a
										// tap is counted only once per press.
										if (lastFingerId == -1 || lastFingerId != sTouch.fingerId) {
												if (touchPad) {
														Color sColor = gui.color;
														sColor.a = 0.2f;
														gui.color = sColor;
												}
												lastFingerId = sTouch.fingerId;
												fingerDownPos = sPos;
												lastFingerId = sTouch.fingerId;
												
												
												// A press within 0.3 s of the first press in the
												// window adds a tap. Otherwise a new window starts
												// at 1.
												if (tapTimeWindow > 0) {
														tapCount++;
												} else {
														tapCount = 1;
														tapTimeWindow = tapTimeDelta;
												}
												
												//update other joystick to make sure this finger is not being used
												foreach (Joystick j in joysticks) {
														if (j != this) {
																j.LatchedFinger(sTouch.fingerId);
														}
												}							
										}
								}
								
								if (lastFingerId == sTouch.fingerId) {
										//Override the tap count with what the iPhone SDK reports if it is greater.
										//This is a workaround, since the iPhone SDK does not currently track taps
										//for multiple touches.
										if (sTouch.tapCount > tapCount) {
												tapCount = sTouch.tapCount;
										}
										
										if (touchPad || worksLikeTouchPad) {
												// Touch pad output is the drag from the press point,
												// divided by half the zone size. For example, a 300
												// px zone with a 75 px drag gives 0.5, clamped to
												// ±1.
												position.x = Mathf.Clamp((sPos.x - fingerDownPos.x) / (touchZone.width / 2.0f), -1.0f, 1.0f);
												position.y = Mathf.Clamp((sPos.y - fingerDownPos.y) / (touchZone.height / 2.0f), -1.0f, 1.0f);
										}
										
										if (!touchPad) {
												//Change the location of the joystick graphic to match where the touch is
												buttonLocation.x = Mathf.Clamp(sFingerObjectLocation.x, guiBoundary.min.x, guiBoundary.max.x);
												buttonLocation.y = Mathf.Clamp(sFingerObjectLocation.y, guiBoundary.min.y, guiBoundary.max.y);		
												gui.transform.position = myCamera.ScreenToWorldPoint(buttonLocation);
										}				
										
										
										
										if (sTouch.phase == TouchPhase.Ended || sTouch.phase == TouchPhase.Canceled) {
												ResetJoystick();
										}
								}
						}
						
						//Get the new X and Y position of the joystick when it is controlled like a joystick
						if (!touchPad && !worksLikeTouchPad) {
								float sHalfWidth = (guiBoundary.max.x - guiBoundary.min.x) / 2f;
								float sHalfHeight = (guiBoundary.max.y - guiBoundary.min.y) / 2f;
								// Maps the clamped knob corner from [min, max] to [-1, 1]. For
								// example, with the default x of 200 and a width of 100, min is
								// 100, max is 300 and half is 100, so x=250 gives 0.5.
								position.x = (buttonLocation.x - sHalfWidth - guiBoundary.min.x) / sHalfWidth;
								position.y = (buttonLocation.y - sHalfHeight - guiBoundary.min.y) / sHalfHeight;
						}
						
						float sAbsoluteX = Mathf.Abs(position.x);
						float sAbsoluteY = Mathf.Abs(position.y);
						
						// Within the dead zone the axis reports 0. With normalize set, output
						// starts at 0 at the dead zone's edge. For example, deadZone 0.2 and input
						// 0.6 give 0.5. A dead zone of 1 divides by zero.
						if (sAbsoluteX < deadZone.x) {
								//Report the joystick as being at the center if it is within the dead zone
								position.x = 0;
						} else if (normalize) {
								//Rescale the output after taking the dead zone into account
								position.x = Mathf.Sign(position.x) * (sAbsoluteX - deadZone.x) / (1 - deadZone.x);
						}
						
						
						
						if (sAbsoluteY < deadZone.y) {
								//Report the joystick as being at the center if it is within the dead zone
								position.y = 0;
						} else if (normalize) {
								//Rescale the output after taking the dead zone into account
								position.y = Mathf.Sign(position.y) * (sAbsoluteY - deadZone.y) / (1 - deadZone.y);
						}
				}		
		}
}
