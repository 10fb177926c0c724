/*
 * Turns each frame's keyboard and mouse state into calls on the camera, sun, scene loader, UI
 * toggle and measurement tool, using a shortcut set that matches the host application. Update
 * first measures mouse movement in pixels and runs the actions that work even with no scene
 * loaded. When the scene has content, it sends input either to sun editing, while the sun modifier
 * is held, or to zoom, orbit, pan, look-around and fly. The in…AtStartOfFrame fields remember
 * which drags were running on the previous frame, so each start callback fires once when a drag
 * begins and each end callback once after it stops. Start must run before Update, because it fills
 * in the shortcut set and the component references.
 */
using System.Runtime.CompilerServices;
using selratia.dots;
using colibri.Scripts;
using UnityEngine;
using VUI;


internal class InputManager : MonoBehaviour
{
	public enum Keymap
	{
		SketchUp,
		Rhino
	}
	/// <summary>
	/// Active shortcut set. updateKeymap replaces it whenever currentKeymap changes, so every
	/// lookup follows the latest keymap.
	/// </summary>
	ShortcutsKeys keys;
	CameraController camControler;
	EnvironmentController environmentController;
	FPSController fpsController;
	SceneManager instancer;
	/// <summary>
	/// Cursor position from the previous processed Update. Pan uses the pixel difference from it,
	/// not the device delta.
	/// </summary>
	Vector2 lastMousePosition;
	/// <summary>
	/// Example: the cursor at (300,200) after (290,205) gives (10,-5).
	/// </summary>
	Vector2 mouseDeltaInPixels;
	/// <summary>
	/// Set when a sun edit begins and cleared on the first frame with no sun key held, so
	/// onStartSunChanges and onEndSunChanges stay paired.
	/// </summary>
	bool inSunChangeAtStartOfFrame;
	bool inOrbitAtStartOfFrame;
	bool inPanAtStartOfFrame;
	bool inZoomAtStartOfFrame;
	/// <summary>
	/// True only on the frame a button-drag zoom ended. checkForLookAround counts it as a fresh
	/// press, so look-around resumes if its key is still held.
	/// </summary>
	bool zoomEndThisFrame;
	bool inFlyAtStartOfFrame;
	/// <summary>
	/// Set from the frame's condition at the end of checkForLookAround.
	/// </summary>
	bool inLookAroundProcess;
	
	public UIEnumParam<Keymap> currentKeymap = new UIEnumParam<Keymap>(Keymap.SketchUp);

	public virtual void Start()
	{
		// Only a host name of exactly "SketchUp" picks SketchUp shortcuts; every other name falls
		// back to Rhino.
		Keymap keymap = (FindObjectOfType<SceneLoader>().appArgs.hostAppName == "SketchUp")
				? Keymap.SketchUp : Keymap.Rhino;
		currentKeymap.SetValue(keymap);
		// keys is set directly here because the handler is only subscribed on the next line.
		updateKeymap(currentKeymap.Value);
		currentKeymap.OnChange += updateKeymap;

		// Components are found by object name, and Update assumes all four exist.
		camControler = GameObject.Find("Camera").GetComponent<CameraController>();
		environmentController = GameObject.Find("Sun").GetComponent<EnvironmentController>();
		fpsController = GameObject.Find("Camera").GetComponent<FPSController>();
		instancer = GameObject.Find("RootNode").GetComponent<selratia.dots.SceneManager>();
	}

	private void updateKeymap(Keymap newKeymap)
	{
		if (newKeymap == Keymap.SketchUp)
		{
			keys = new ShortcutsSketchUP();
		}
		else
		{
			keys = new ShortcutsRhino();
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// If any InputField in the scene has focus, typed keys belong to it, so Update skips all
	/// shortcut handling for that frame.
	/// </summary>
	bool HaveFocusedInputField()
	{
		UnityEngine.UI.InputField[] arrayInputField = FindObjectsOfType<UnityEngine.UI.InputField>();
		bool condition = false;
		foreach (UnityEngine.UI.InputField inputfield in arrayInputField)
		{
			if (inputfield.isFocused)
			{
				condition = true;
				break;
			}
		}
		return condition;
	}

	void Update()
	{
		// This returns before lastMousePosition is refreshed, so the first pixel delta after focus
		// leaves covers all movement made while typing.
		if (HaveFocusedInputField())
			return;

		mouseDeltaInPixels = UnityEngine.InputSystem.Mouse.current.position.ReadValue() - lastMousePosition;
		lastMousePosition = UnityEngine.InputSystem.Mouse.current.position.ReadValue();

		// These run even on an empty scene, so load, clear and camera reset work before anything
		// is shown.
		checkForFlyModeChanges();
		checkForFlySpeedChanges();
		checkForLoadScene();
		checkForClearScene();
		checkCameraReset();

		// These flags stay false when the scene is empty, so the end checks below close any drag
		// that is still open.
		bool orbit = false;
		bool pan = false;
		bool changeSunDirection = false;
		bool changeSunIntensity = false;
		bool changeSunIndirect = false;

		if (!instancer.SceneEmpty())
		{
			checkForResetEnvironment();
			checkForManualUpdateIndirectLight();

			// The sun modifier sends the mouse entirely to lighting and skips camera moves. When
			// several sun keys are held, direction wins over intensity, and intensity over
			// indirect.
			if (keys.changeSunModifirekey.isPressed)
			{
				changeSunDirection = keys.changeSunDirection.isPressed;
				changeSunIntensity = keys.changeSunIntensity.isPressed;
				changeSunIndirect = keys.changeSunIndirectIntensity.isPressed;
				if (!inSunChangeAtStartOfFrame && (
					changeSunDirection || changeSunIntensity || changeSunIndirect ))
				{
					environmentController.onStartSunChanges();
					inSunChangeAtStartOfFrame = true;
				}
				if (changeSunDirection)
				{
					fpsController.PushInteractionTimed(1.9f);
					// Direction uses both axes of the device delta; intensity and indirect use
					// only the vertical one.
					Vector2 vector = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
					environmentController.changeSunDirection(vector.x, vector.y);
				}
				else if (changeSunIntensity)
				{
					fpsController.PushInteractionTimed(1.9f);
					float y = UnityEngine.InputSystem.Mouse.current.delta.ReadValue().y;
					environmentController.changeSunIntensity(y);
				}
				else if (changeSunIndirect)
				{
					fpsController.PushInteractionTimed(1.9f);
					float y = UnityEngine.InputSystem.Mouse.current.delta.ReadValue().y;
					environmentController.changeSunIndirectIntensity(y);
				}
			}
			else
			{
				checkForZoom();
				// Orbit and pan run only when not flying. Zoom, look-around and fly are checked in
				// both modes.
				if (!camControler.IsFlying.Value)
				{
					bool panZoomModifireIsPressed = keys.panModifire.isPressed ||
												zoomModifireIsPresed();
					bool panZoomModifireReleased = keys.panModifire.wasReleasedThisFrame ||
											zoomModifireIsReleasedThisFrame();

					// Holding a pan or zoom modifier turns the orbit button into pan or zoom, so
					// orbit stops.
					orbit = keys.orbit.isPressed && !panZoomModifireIsPressed;
					if (orbit && !inOrbitAtStartOfFrame)
					{
						// The argument is false when orbit restarts on the frame a pan or zoom
						// modifier is released while the orbit button stays down.
						camControler.onStartOrbit(!panZoomModifireReleased);
						inOrbitAtStartOfFrame = true;
					}
					if (orbit)
					{
						fpsController.PushInteractionTimed(1.9f);
						Vector2 vector = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
						camControler.onOrbit(vector.x, vector.y);
					}

					// The cursor must be over the canvas only to start a pan; a running pan
					// continues off the canvas. A pan never starts during a zoom drag.
					pan = keys.pan.isPressed && keys.panModifire.isPressed &&
						(inPanAtStartOfFrame || CameraController.isMouseOverCanvas()) &&
						!inZoomAtStartOfFrame;
					// On its first frame pan only records its start; movement is applied from the
					// next frame on.
					if (pan && !inPanAtStartOfFrame)
					{
						camControler.onStartPan();
						inPanAtStartOfFrame = true;
					}
					else if (pan)
					{
						fpsController.PushInteractionTimed(1.9f);
						camControler.onPan(-mouseDeltaInPixels.x, -mouseDeltaInPixels.y);
					}
					else if (inPanAtStartOfFrame)
					{
						camControler.onEndPan();
						inPanAtStartOfFrame = false;
					}
				}

				checkForLookAround();
				checkForFly();
			}
		}

		// These end checks run after both branches, so releasing a key, holding the sun modifier
		// or the scene becoming empty ends the matching drag exactly once.
		if (inSunChangeAtStartOfFrame && !(changeSunDirection || changeSunIntensity || changeSunIndirect))
		{
			environmentController.onEndSunChanges();
			inSunChangeAtStartOfFrame = false;
		}
		if (inOrbitAtStartOfFrame && !orbit)
		{
			camControler.onEndOrbit();
			inOrbitAtStartOfFrame = false;
		}
		if (inPanAtStartOfFrame && !pan)
		{
			camControler.onEndPan();
			inPanAtStartOfFrame = false;
		}
		if (inZoomAtStartOfFrame && instancer.SceneEmpty())
		{
			camControler.onEndZoom();
			inZoomAtStartOfFrame = false;
		}
		if (inFlyAtStartOfFrame && instancer.SceneEmpty())
		{
			camControler.onEndFlying();
			inFlyAtStartOfFrame = false;
		}
		if (inLookAroundProcess && instancer.SceneEmpty())
		{
			camControler.onEndLookAround();
			inLookAroundProcess = false;
		}

		checkUIChanges();
		checkForMeasurement();
	}

    /// <summary>
    /// Nothing happens if no MeasurementTool exists. Clicks cycle through placing a start point,
    /// placing an end point, and clearing both to begin a new line.
    /// </summary>
    private void checkForMeasurement()
    {
        MeasurementTool measurementTool = FindObjectOfType<MeasurementTool>();
        if (measurementTool == null)
            return;

        // While the tool is active, the point-selection key's collisions with other shortcuts are
        // switched off. Escape switches them back on.
        if(keys.measurementTool.isPressed)
		{
			measurementTool.isActive.SetValue(true);
			keys.deactivateCollisionsOfProperty("measurementToolPointSelection");
		}

		if (measurementTool.isActive.GetValue() &&
			keys.measurementToolPointSelection.wasPressedThisFrame &&
			CameraController.isMouseOverCanvas())
		{
			// Example: the third click finds PointsCount 2, removes the old line and places a new
			// start.
			if (measurementTool.PointsCount == 0)
			{
				measurementTool.createStartPoint();
			}
			else if(measurementTool.PointsCount == 1)
			{
				measurementTool.createEndPoint();
			}
			else
			{
				measurementTool.destroyLineAndSpheres();

				measurementTool.createStartPoint();
			}
		}

		if(measurementTool.isActive.GetValue() &&
		   measurementTool.PointsCount == 1)
		{
			// While only the start point exists, the line follows the mouse every frame.
			measurementTool.drawLineToMousePosition();
		}

		// Escape is read from the keyboard directly, whatever the keymap.
		if (UnityEngine.InputSystem.Keyboard.current.escapeKey.isPressed)
		{
			measurementTool.isActive.SetValue(false);
			keys.activateCollisionsOfProperty("measurementToolPointSelection");
		}
	}

    private bool zoomModifireIsPresed()
	{
		return keys.zoomModifire.isPressed || keys.zoomModifire1.isPressed;
	}

	private bool zoomModifireIsReleasedThisFrame()
	{
		return keys.zoomModifire.wasReleasedThisFrame || keys.zoomModifire1.wasReleasedThisFrame;
	}

	private void checkForZoom()
	{
		zoomEndThisFrame = false;
		// Like pan, the zoom drag needs the canvas only to start. Its running state is stored at
		// the end of this method.
		bool zoom = keys.zoom.isPressed && zoomModifireIsPresed() &&
					(inZoomAtStartOfFrame || CameraController.isMouseOverCanvas());
		if (zoom && !inZoomAtStartOfFrame)
		{
			// The argument is false when an orbit was running on the previous frame.
			camControler.onStartZoom(!inOrbitAtStartOfFrame);
		}
		else if (zoom)
		{
            fpsController.PushInteractionTimed(1.9f);
            float zoomDelta = UnityEngine.InputSystem.Mouse.current.delta.ReadValue().y;
			camControler.onZoom(zoomDelta);
        }
		else if (inZoomAtStartOfFrame)
		{
			camControler.onEndZoom();
			zoomEndThisFrame = true;
		}
		inZoomAtStartOfFrame = zoom;

		// Scroll is divided by a fixed scale, for example 120 becomes about 0.00227. Zero scroll
		// is ignored, and scrolling zooms only over the canvas.
		float zoomScrollDelta = UnityEngine.InputSystem.Mouse.current.scroll.ReadValue().y / 52800f;
		if (!Mathf.Approximately(zoomScrollDelta, 0f) && CameraController.isMouseOverCanvas())
		{
            fpsController.PushInteractionTimed(1.9f);
            camControler.onZoomWithMouseScroll(zoomScrollDelta);
		}
	}

	private void checkForFly()
	{
		// Create new state and set all buttons to false.
		CameraController.FlyState flyState = new CameraController.FlyState();

		// Only check for keys buttons if camera fly is activated.
		if (camControler.IsFlying.Value)
		{
			if (keys.forward1.isPressed || keys.forward2.isPressed) flyState.forward = true;
			if (keys.backward1.isPressed || keys.backward2.isPressed) flyState.backward = true;
			if (keys.left1.isPressed || keys.left2.isPressed) flyState.left = true;
			if (keys.right1.isPressed || keys.right2.isPressed) flyState.right = true;
			if (keys.up1.isPressed || keys.up2.isPressed) flyState.up = true;
			if (keys.down1.isPressed || keys.down2.isPressed) flyState.down = true;
		}

		// No held direction ends flying, and this includes leaving fly mode with keys still held.
		if (flyState.IsFlying())
		{
            fpsController.PushInteractionTimed(1.9f);
            if (!inFlyAtStartOfFrame)
			{
				camControler.onStartFlying();
				inFlyAtStartOfFrame = true;
			}
			bool increaseFlySpeed = keys.increaseSpeedWhileFly.isPressed;
			camControler.Fly(flyState, increaseFlySpeed);
		}
		else if (inFlyAtStartOfFrame)
		{
			camControler.onEndFlying();
			inFlyAtStartOfFrame = false;
		}
	}

	private void checkForLookAround()
	{
		bool lookAroundIsPressed = keys.lookAround.isPressed || keys.lookAround1.isPressed || keys.lookAround2.isPressed;
		bool lookAroundWasPressed = keys.lookAround.wasPressedThisFrame || keys.lookAround1.wasPressedThisFrame ||
									keys.lookAround2.wasPressedThisFrame || zoomEndThisFrame && lookAroundIsPressed;

		// Starting needs fly mode, no zoom drag, a press this frame and the cursor over the
		// canvas. Continuing needs only the key held.
		bool condition = camControler.IsFlying.Value &&
						 !inZoomAtStartOfFrame &&
						(lookAroundIsPressed && inLookAroundProcess ||
						 lookAroundWasPressed && CameraController.isMouseOverCanvas());

		if (condition)
		{
            fpsController.PushInteractionTimed(1.9f);
            if (lookAroundWasPressed)
			{
				camControler.onStartLookAround();
				inLookAroundProcess = true;
			}
			Vector2 vector = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
			camControler.onLookArounde(vector.x, vector.y);
        }
		else if (inLookAroundProcess)
		{
			camControler.onEndLookAround();
		}
		inLookAroundProcess = condition;
	}

	private void checkForFlyModeChanges()
	{
		if (keys.changeFlyMode.wasPressedThisFrame)
		{
			camControler.onChangeFlyMode();
		}
	}

	private void checkForFlySpeedChanges()
	{
		// Speed changes every frame the keys are held, not once per press, and only left Ctrl
		// counts.
		if (camControler.IsFlying.Value)
		{
			bool ctrlPressed = UnityEngine.InputSystem.Keyboard.current.leftCtrlKey.isPressed;
			if (keys.increaseSpeed.isPressed & ctrlPressed)
			{
				camControler.increaseFlySpeed();
			}
			if (keys.decreaseSpeed.isPressed & ctrlPressed)
			{
				camControler.decreaseFlySpeed();
			}
		}
	}
	
	private void checkForManualUpdateIndirectLight()
	{
		if (keys.manualUpdateIndirectLight.isPressed && UnityEngine.InputSystem.Keyboard.current.leftCtrlKey.isPressed)
		{
			fpsController.PushInteractionTimed(1.9f);
			DynamicGI.UpdateEnvironment();
		}
	}

	private void checkForResetEnvironment()
	{
		if (keys.resetEnvironment.isPressed)
		{
			fpsController.PushInteractionTimed(1.9f);
			// The sun is looked up by name again instead of using environmentController.
			GameObject.Find("Sun").GetComponent<EnvironmentController>().ResetValues();
		}
	}

	private void checkForLoadScene()
	{
		bool ctrlPressed = UnityEngine.InputSystem.Keyboard.current.leftCtrlKey.isPressed;
		// Only left Ctrl counts for loading, while clearing accepts either Ctrl. Loading fires once
		// per press; clearing fires on every frame the keys are held.
		if ((keys.loadScene1.wasPressedThisFrame || keys.loadScene2.wasPressedThisFrame) & ctrlPressed)
		{
			fpsController.PushInteractionTimed(1.9f);
			FindObjectOfType<SceneLoader>().LoadScene(null);
		}
	}

	private void checkForClearScene()
	{
		bool ctrlPressed = UnityEngine.InputSystem.Keyboard.current.leftCtrlKey.isPressed ||
							UnityEngine.InputSystem.Keyboard.current.rightCtrlKey.isPressed;
		if ((keys.clearScene1.isPressed || keys.clearScene2.isPressed) & ctrlPressed)
		{
			fpsController.PushInteractionTimed(1.9f);
			FindObjectOfType<SceneLoader>().ClearScene();
		}
	}

	private void checkCameraReset()
	{
		// Resets on every frame the key is held.
		if (keys.resetCamera.isPressed)
		{
			fpsController.PushInteractionTimed(1.9f);
			camControler.ResetPosition();
		}
	}
	private void checkUIChanges()
	{
		if (keys.hideUI.wasPressedThisFrame)
		{
			HideUIToggle uiToogle = FindObjectOfType<HideUIToggle>();
			// Flips visibility, but the result is false whenever active is false. Example: visible
			// false with active false stays false.
			uiToogle.isVisibleUI.Value = (!uiToogle.isVisibleUI.Value) && uiToogle.active;
		}
	}
}
