/*
 * Measures between two points picked in the scene. It draws spheres at the points, joins them with
 * a cylinder and reports the distances on the bottom info panel. PointsCount drives the flow:
 * createStartPoint sets it to 1 and builds the objects, drawLineToMousePosition previews the end
 * point, and createEndPoint fixes it at 2. Toggling isActive subscribes or unsubscribes the
 * scene-state and camera-movement handlers. While active, every camera move rescales the spheres
 * and cylinder so they keep a constant on-screen size.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MeasurementTool : MonoBehaviour {

	private SceneLoader sceneLoader;
	private CameraController cameraController;
	private FPSController fPSController;

	private BottomInfoPanel bottomInfoPanel;

	private GameObject lineGO;
	private GameObject lineCylinder;
	private GameObject startPointSphere;
	private GameObject endPointSphere;

	private Vector3 startPoint = new Vector3(0, 0, 0);
	private Vector3 endPoint = new Vector3(0, 0, 0);

	public UIParam<bool> isActive = new UIParam<bool>(false);

	/// <summary>
	/// Delegates are stored in fields so that += and -= in activate and deactivate work on the same
	/// delegate instance.
	/// </summary>
	private System.Action updateCylinderAndPointsSizeDelegate;

	private System.Action<SceneLoader.State> deactivateToolDelegate;

	private int pointsCount;
	public int PointsCount {
		get {
			return pointsCount;
		}
		private set {
			pointsCount = value;
		}
	}

	private void Start()
    {
		bottomInfoPanel = FindObjectOfType<BottomInfoPanel>();
		fPSController = GameObject.Find("Camera").GetComponent<FPSController>();
		cameraController = FindObjectOfType<CameraController>();

		sceneLoader = FindObjectOfType<SceneLoader>();

		updateCylinderAndPointsSizeDelegate = updateCylinderAndPointsSize;
		// Starting an initial scene load clears the measurement.
		deactivateToolDelegate = newState => { 
			if(newState == SceneLoader.State.LoadingInitial){
				isActive.SetValue(false);
			}
		};

		isActive.OnChange += on => {
			if (on) activateTool();
			else deactivateTool();
		};
    }

	private void activateTool() {
		sceneLoader.CurrentState.OnChange += deactivateToolDelegate;
		cameraController.TransformChanged += updateCylinderAndPointsSizeDelegate;
		showOrUpdateMessage();
	}

	/// <summary>
	/// The panel is cleared after destroyLineAndSpheres because that call writes the first-point
	/// prompt back onto the panel.
	/// </summary>
	private void deactivateTool() {
		sceneLoader.CurrentState.OnChange -= deactivateToolDelegate;
		cameraController.TransformChanged -= updateCylinderAndPointsSizeDelegate;
		destroyLineAndSpheres();
		FindObjectOfType<BottomInfoPanel>().content.SetValue("");
		fPSController.VSyncOn.SetValue(true);
		fPSController.PushInteractionTimed(1.9f);
	}

	/// <summary>
	/// The start sphere is visible at once, but the end sphere stays hidden until createEndPoint
	/// and the cylinder stays hidden until updateLine. All three are children of lineGO, so
	/// destroying it removes them together.
	/// </summary>
	private void createLine(){
		lineGO = new GameObject("Measurement line");

		Material lineMaterial = Resources.Load<Material>("TargetSphereMtl");
        lineCylinder = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
		lineCylinder.name = "Line cylinder";
        lineCylinder.transform.SetParent(lineGO.transform);
        lineCylinder.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
        MeshRenderer lineObjectMR = lineCylinder.GetComponent<MeshRenderer>();
        lineObjectMR.material = lineMaterial;
		lineObjectMR.shadowCastingMode = ShadowCastingMode.Off;
        lineCylinder.transform.position = Vector3.zero;
        lineCylinder.transform.rotation = Quaternion.identity;
		lineCylinder.layer = LayerMask.NameToLayer("Custom UI");
        lineCylinder.SetActive(false);

        Vector3 sphereScale = new Vector3(0.1f, 0.1f, 0.1f);

		startPointSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		startPointSphere.name = "StartPointSphere";
		startPointSphere.transform.SetParent(lineGO.transform);
		startPointSphere.transform.position = startPoint;
		startPointSphere.transform.localScale = sphereScale;
		MeshRenderer startPointSphereMR = startPointSphere.GetComponent<MeshRenderer>();
		startPointSphereMR.material = lineMaterial;
		startPointSphereMR.shadowCastingMode = ShadowCastingMode.Off;

		endPointSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		endPointSphere.name = "EndPointSphere";
		endPointSphere.transform.SetParent(lineGO.transform);
		endPointSphere.transform.position = endPoint;
		endPointSphere.transform.localScale = sphereScale;
		MeshRenderer endPointSphereMR = endPointSphere.GetComponent<MeshRenderer>();
		endPointSphereMR.material = lineMaterial;
		endPointSphereMR.shadowCastingMode = ShadowCastingMode.Off;
        endPointSphere.SetActive(false);
    }

	public void destroyLineAndSpheres(){
		destroyLine();
        Destroy(startPointSphere);
        Destroy(endPointSphere);
		this.PointsCount = 0;

		showOrUpdateMessage();
    }

	private void destroyLine(){
		Destroy(lineCylinder);
		Destroy(lineGO);
    }

	/// <summary>
	/// Moves the end point with the mouse as a preview and turns VSync off; createEndPoint or leaving the tool turns it
	/// back on. The spheres from createStartPoint must already exist.
	/// </summary>
	public void drawLineToMousePosition(){
		endPoint = cameraController.GetWorldPosFromMousePositionHandleClickOutsideMesh();
        updateLine();
        fPSController.VSyncOn.SetValue(false);
	}

	/// <summary>
	/// Sphere positions are set first because updateCylinderPosition reads them rather than the
	/// stored points.
	/// </summary>
	public void updateLine()
    {
        startPointSphere.transform.position = startPoint;
        endPointSphere.transform.position = endPoint;
        updateCylinderPosition();
        updateCylinderAndPointsSize();
	    lineCylinder.SetActive(true);
	}

	/// <summary>
	/// The Unity cylinder primitive is two units tall along local Y, so the Y scale is half the
	/// length: from (0,0,0) to (0,0,3) the centre is (0,0,1.5) and the Y scale is 1.5. LookAt aims
	/// local Z at the start point, and the extra 90 degrees about X turns local Y onto the line.
	/// </summary>
	private void updateCylinderPosition()
    {
        Vector3 dir = endPointSphere.transform.position - startPointSphere.transform.position;
        Vector3 middlePoint = startPointSphere.transform.position + (dir / 2);
        lineCylinder.transform.position = middlePoint;
        lineCylinder.transform.LookAt(startPointSphere.transform.position);

        Vector3 latestRotation = lineCylinder.transform.rotation.eulerAngles;
        latestRotation.x += 90;
        lineCylinder.transform.rotation = Quaternion.Euler(latestRotation);

        Vector3 latestScale = lineCylinder.transform.localScale;
        latestScale.y = (endPointSphere.transform.position - startPointSphere.transform.position).magnitude / 2;
        lineCylinder.transform.localScale = latestScale;
    }

	/// <summary>
	/// Projects the point onto the segment and clamps to its ends: for the segment (0,0,0) to
	/// (2,0,0) and point (5,1,0), the dot of 5 clamps to 2 and gives (2,0,0). When the ends
	/// coincide, the zero direction makes it return start.
	/// </summary>
	private static Vector3 nearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 point){
        Vector3 direction = end - start;
        float length = direction.magnitude;
        direction.Normalize();

        float dot = Vector3.Dot(point - start, direction);
        dot = Mathf.Clamp(dot, 0f, length);

        return start + direction * dot;
    }

	private void updateCylinderAndPointsSize()
    {
        //to give the same size of points and with of cylinder we need to calculate closest point on line which is cylinder, and then method getScaleWhichCorespondendOfDistanceToCamera will return
        //the scale which will give always same size. Without this, the closter you come, the bigger objects are in size.
        if (!this.isActive.GetValue() || this.PointsCount == 0) return;

        Vector3 nearestPoinyOnFiniteLine = nearestPointOnFiniteLine(this.startPoint, this.endPoint, cameraController.transform.position);
		float scaleToMaintainConstantSize = cameraController.getScaleWhichCorespondendOfDistanceToCamera(nearestPoinyOnFiniteLine);
		
        // Spheres take the full scale and the cylinder's thickness half of it; its length in Y is
        // kept.
        float pointsSize = scaleToMaintainConstantSize / 1;
        float lineSize = scaleToMaintainConstantSize / 2;

        startPointSphere.transform.localScale = new Vector3(pointsSize, pointsSize, pointsSize);
        endPointSphere.transform.localScale = startPointSphere.transform.localScale;
        lineCylinder.transform.localScale = new Vector3(lineSize, lineCylinder.transform.localScale.y, lineSize);
    }

	public void createStartPoint(){
		// The previous line and its child spheres are destroyed before a new start point is
		// picked. The end equals the start until a second point is chosen.
		destroyLine();
		startPoint = cameraController.GetWorldPosFromMousePositionHandleClickOutsideMesh();
		endPoint = startPoint;
		createLine();
		this.PointsCount = 1;
		showOrUpdateMessage();
    }

	public void createEndPoint(){
		endPoint = cameraController.GetWorldPosFromMousePositionHandleClickOutsideMesh();
		endPointSphere.SetActive(true);
		updateLine();
		FindObjectOfType<FPSController>().VSyncOn.SetValue(true);
		this.PointsCount = 2;
		showOrUpdateMessage();
	}

	private void showOrUpdateMessage() {
        string bottomMessageText = "";
		if (this.PointsCount == 0) {
            bottomMessageText = "Measurement tool - Select the first point.";
        }
        else if(this.PointsCount == 1) {
            bottomMessageText = "Measurement tool - Select a second point.";
        }
		else {
	
			// World units are treated as metres and shown in centimetres. Horizontal distance
			// drops the height by packing x and z into a vector whose third component is zero. For
			// (0,0,0) to (3,4,0), the readings are 500.0, 400.0 and 300.0.
			float distance = Vector3.Distance(startPoint, endPoint);
			float deltaHeigth = Mathf.Abs(startPoint.y - endPoint.y);
			float deltaWidth = Vector3.Distance(new Vector3(startPoint.x, startPoint.z), new Vector3(endPoint.x, endPoint.z));
			string distanceText = (distance*100).ToString("0.0");
			string distanceToHeightText = (deltaHeigth*100).ToString("0.0");
			string distanceToWidthText = (deltaWidth*100).ToString("0.0");

			bottomMessageText = "Measurement tool - Distance: " + distanceText + "cm | "
						+ "Verical: " + distanceToHeightText + "cm | "
						+ "Horizontal: " + distanceToWidthText + "cm";
			
		}
        bottomInfoPanel.content.SetValue(bottomMessageText);
	}
}
