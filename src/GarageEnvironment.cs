/*
 * Runs the garage's car preview. Start loads the loadout from the profile; GetCurrentCars and
 * UpdateCar then instantiate the car card in loadout slot 0 at anchors[0], strip its physics and
 * gameplay parts and mount its weapons. ViewCar works out a focus point, camera pose and field of
 * view. OnUpdate eases viewCamera from the pose captured at the start toward that target, and
 * ChangeView reuses the same tween to reach fixed camera objects. cars, loadout and the camera
 * target fields are shared by all of these, and most paths assume GetCurrentCars has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarageEnvironment : FrontEndScreen {
	// Camera Views
	public enum CameraView : int {
		None,
		Car,
		Collection,
		Loadout,
		Mission,
		Store
	}
	public const string CameraFocusName = "Camera_Focus";

	/// <summary>
	/// World heights used by OnUpdateOrbitCamera to clamp pitch, so the orbit neither lifts the
	/// camera above ceilingHeight nor drops it below minHeightOffGround.
	/// </summary>
	private const float ceilingHeight = 5.4f;
	private const float minHeightOffGround = 1.5f;

	public GameObject[] anchors = new GameObject[5];
	public GameObject viewCamera; // camera that previews the cars
	public GameObject collectionCamera;
	public GameObject missionCamera;
	public GameObject storeCamera;
	public float momentumDecay = 0.9f;
	/// <summary>
	/// Indexed by (int)CameraView in SetCameraView, so entry 0 belongs to None.
	/// </summary>
	public AudioClip[] cameraAudio = new AudioClip[System.Enum.GetValues(typeof(CameraView)).Length];

	// cars
	public class Preview {
		public CarData data;
		public GameObject model;
	}
	/// <summary>
	/// GetCurrentCars allocates five slots, but UpdateCar and ViewCar only fill and read slot 0;
	/// the field is null until GetCurrentCars first runs.
	/// </summary>
	private Preview[] cars = null;
	private int currentCar = 0;

	// camera tweening
	public float tweenRate = 2f;
	/// <summary>
	/// Set to 1 when a move starts and lowered by tweenRate per second until it reaches 0, so a
	/// tweenRate of 2 gives a half-second move; IsChangingCar is true while it is above 0.
	/// </summary>
	private float tween = 0f;
	/// <summary>
	/// Start pose of the current tween, captured when ChangeView or ViewCar begins a move.
	/// </summary>
	private Vector3[] tweenPos = new Vector3[1];
	private Vector3[] tweenRot = new Vector3[1];
	/// <summary>
	/// Field of view at the tween start (index 0) and at the target (index 1).
	/// </summary>
	private float[] tweenFov = new float[2];
	private Vector3 cameraPosition = Vector3.zero;
	private Vector3 cameraEulers = Vector3.zero;
	private Vector3 cameraFocus = Vector3.zero;
	/// <summary>
	/// 0, 1 or -1: whether the tween's start point drifts during a loadout move, and to which side.
	/// </summary>
	private int doStartPositionMove = 0;
	private bool allowCameraLook = false;
	private Vector2 lastDragPos = Vector2.zero;
	/// <summary>
	/// Per-frame pitch and yaw change from dragging, scaled by viewCarFingerSpeed and decayed in
	/// the orbit code.
	/// </summary>
	private Vector2 dragInertia = Vector2.zero;

	// user interaction
	private CameraView cameraView = CameraView.None;

	// loadout
	Inventory.Card[] loadout = new Inventory.Card[System.Enum.GetValues(typeof(ItemSlot)).Length];
	private bool isLoadout = false;

	private DebugOption viewCarFingerSpeed = new DebugOption("Camera/View Car Finger Speed", 9f, 0.0001f, 1000f);

	private GameObject CurrentCar { get { return Selection.model; } }

	private static GarageEnvironment _internal_instance;
	public static GarageEnvironment Instance
	{
		get
		{
			if (_internal_instance == null)
			{
				_internal_instance = (GarageEnvironment) GameObject.FindObjectOfType(typeof(GarageEnvironment));
			}
			
			return _internal_instance;
		}
	}

	public bool AllowCameraLook {
		get { return allowCameraLook; }
		set { allowCameraLook = value; }
	}

	public bool IsChangingCar { get { return (tween != 0f); } }

	public Preview Selection {
		get { return cars[currentCar]; }
	}

	// data selected via the UI
	Inventory.Card currentCarCard;

	// ==============================================================================
	public override void OnShow() {
		viewCamera.gameObject.active = true;
		missionCamera.SetActiveRecursively(false);
		storeCamera.SetActiveRecursively(false);
		collectionCamera.SetActiveRecursively(false);
	}

	public override void OnHide() {
		viewCamera.gameObject.active = false;
	}

	void Start() {
		bool cardFound = false;
		for (int i = 0; i < 5; i++) {
			Inventory.Card c = Profile.Inventory.GetCarAt(i);
			if (c != null) {
				cardFound = true;
				break;
			}
		}

		// Make sure the player always has a car
		if (!cardFound) {
			Profile.GuaranteeCar();
		}

		// Default our loadout to their saved settings
		foreach (ItemSlot slot in System.Enum.GetValues(typeof(ItemSlot))) {
			if (slot == ItemSlot.Count) {
				continue;
			}
			Inventory.Card equipped = null;
			if (slot == ItemSlot.Car) {
				equipped = Profile.Inventory.GetCarAt(currentCar);
			} else {
				equipped = Profile.Inventory.GetEquippedItem(currentCar, slot);
			}
			loadout[(int)slot] = equipped;
		}

		GetCurrentCars();
		ViewCar(false);
	}

	void OnDestroy() {
		_internal_instance = null;
	}

	public override void OnUpdate() {
		// While ViewFrame.Active is set, neither drag input nor the tween runs, and the camera is
		// left where it is.
		if (ViewFrame.Active) {
			return;
		}

		OnUpdateInput();

		tween = Mathf.Max(tween - Time.deltaTime * tweenRate, 0f);

		if (tween > 0f) {
			// percent rises from 0 to 1 as tween falls; a tween of 0.75 feeds 0.25 to
			// MathUtil.EaseBetween.
			float percent = MathUtil.EaseBetween(1f - tween);

			// The start yaw becomes a ground direction, rotated 90 degrees ((x, z) to (-z, x)) and
			// signed by doStartPositionMove. Sliding the start point along it at 45 units per
			// second bends the path sideways.
			if (doStartPositionMove != 0) {
				Vector3 v = MathUtil.HeadingToVector3(tweenRot[0].y);
				v.y = 0f;
				v = new Vector3(-v.z, 0f, v.x) * (float)doStartPositionMove;
				v.Normalize();
				tweenPos[0] = tweenPos[0] + (v * 45f * Time.deltaTime);
			}

			viewCamera.transform.position = Vector3.Lerp(tweenPos[0], cameraPosition, percent);

			Vector3 euler = Vector3.zero;
			// LerpAngle takes the short way around 360, so a yaw going from 350 to 10 passes
			// through 0 instead of sweeping back.
			euler.x = Mathf.LerpAngle(tweenRot[0].x, cameraEulers.x, percent);
			euler.y = Mathf.LerpAngle(tweenRot[0].y, cameraEulers.y, percent);
			euler.z = Mathf.LerpAngle(tweenRot[0].z, cameraEulers.z, percent);
			viewCamera.transform.eulerAngles = euler;

			Camera cam = viewCamera.GetComponent<Camera>();
			if (cam != null) {
				cam.fov = Mathf.Clamp(tweenFov[0] + (tweenFov[1] - tweenFov[0]) * percent, 60f, 80f);
			}
		}
		else {
			// Once settled, the target pose is copied every frame, so later writes to
			// cameraPosition or cameraEulers show at once.
			viewCamera.transform.position = cameraPosition;
			viewCamera.transform.eulerAngles = cameraEulers;
		}
	}

	private void OnUpdateInput() {
		// Test if inertia motion should be killed
		if (currentCarCard == null || !AllowCameraLook) {
			dragInertia = Vector3.zero;
			return;
		}

		Vector2 pos = Vector2.zero;
		BriteviaCursorState cursorState = BriteviaCursorState.None;

		if( GenUtil.GetGenericSystemType() == GenUtil.EGenericType.DESKTOP_COMPUTER ) {
			if( Input.GetMouseButtonDown( 0 ) ) {
				pos = Input.mousePosition;
				cursorState = BriteviaCursorState.Pressed;
			} else if( Input.GetMouseButton( 0 ) ) {
				pos = Input.mousePosition;
				cursorState = BriteviaCursorState.Held;
			}
		} else {
			Vector2 cursorPos;
			if( BriteviaCore.GetCursor( out cursorPos, out cursorState ) ) {
				pos = cursorPos;
			}
		}
		
		// A zero position counts as no input, so a touch exactly at the screen origin is ignored.
		if (pos != Vector2.zero) {
			if (cursorState == BriteviaCursorState.Pressed) {
				lastDragPos = pos;
			}
			else if (cursorState == BriteviaCursorState.Held) {
				// The pixel delta is multiplied by 0.01, clamped to -1..1 per axis, and y is
				// negated; 50 px right and 300 px up give (0.5, -1).
				Vector2 delta = pos - lastDragPos;
				delta *= 0.01f;
				delta.x = Mathf.Clamp(delta.x, -1f, 1f);
				delta.y = -Mathf.Clamp(delta.y, -1f, 1f);
				dragInertia = delta;
			}
		}

		lastDragPos = pos;
	}

	// Make the camera orbit the vehicle
	private void OnUpdateOrbitCamera() {
		// Magnitude of the vector going from the car to the camera
		float cameraDirMag = GetViewOffset(false).magnitude;

		// The orbit radius starts at the default offset length (the car's size) plus the generic
		// and per-car extra distances.
		cameraDirMag += GameData.GenericGameData.garageCam_orbitExtraCamDist + Selection.data.garageCam_orbitExtraCamDist;

		// project the camera direction and car forward direction onto fwd-left plane
		Vector3 camDriveDir = cameraPosition - cameraFocus;
		camDriveDir.y = 0f;
		camDriveDir.Normalize();

		float carCamDirDotCarFwdDir = Vector3.Dot(camDriveDir, CurrentCar.transform.forward);
		float carCamDirDotCarRightDir = Vector3.Dot(camDriveDir, CurrentCar.transform.right);

		// Scaling the sideways part and taking the length of (forward, right) changes the radius
		// by angle. With a combined scale of 0.5, a camera straight to the side gets half the
		// radius and one straight behind keeps all of it.
		carCamDirDotCarRightDir *= GameData.GenericGameData.garageCam_orbitSideDistScale + Selection.data.garageCam_orbitSideDistScale;

		float fwdRightDot = Mathf.Sqrt(carCamDirDotCarFwdDir * carCamDirDotCarFwdDir + carCamDirDotCarRightDir * carCamDirDotCarRightDir);

		// scale the distance of the camera from the car by its alignment with the car's forward and right directions
		cameraDirMag *= fwdRightDot;

		// Handle rotation based off mouse/touch inertia
		if (dragInertia.sqrMagnitude > 0.001f) {
			cameraEulers.x += dragInertia.y * (float)viewCarFingerSpeed;
			if (cameraEulers.x >= 180f) {
				cameraEulers.x -= 360f;
			}
			cameraEulers.y += dragInertia.x * (float)viewCarFingerSpeed;

			dragInertia = dragInertia * 0.9f;
		}

		// Clamp against the height of the ceiling based on distance
		float ang = Mathf.Asin(Mathf.Clamp01((ceilingHeight - cameraFocus.y) / cameraDirMag)) * Mathf.Rad2Deg;
		ang = Mathf.Min(ang, 60f);
		if (cameraEulers.x > ang) {
			cameraEulers.x = ang;
		}

		// bottom clamp needs to be fixed to the ground
		else if (cameraEulers.x < 10f) {
			// Below 10 degrees the pitch may go negative only until the camera reaches
			// minHeightOffGround; a focus at height 1.5 gives a limit of 0.
			float minAng = -Mathf.Asin((cameraFocus.y - minHeightOffGround) / cameraDirMag) * Mathf.Rad2Deg;
			if (cameraEulers.x < minAng) {
				cameraEulers.x = minAng;
			}
		}

		// The camera sits radius units back from the focus along the rotated forward axis.
		cameraPosition = cameraFocus + Quaternion.Euler(cameraEulers) * Vector3.forward * -cameraDirMag;
	}

	// retrieve selected item and model from UI
	private void UpdateCar() {
		UpdateCar(loadout[0]);
	}

	private void UpdateCar(Inventory.Card card) {
		loadout[0] = card;

		int k = 0;
		// The old model is destroyed first. A null card, or a name with no CarData, leaves slot 0
		// without a new model.
		if (cars[k] != null && cars[k].model != null) {
			GameObject.Destroy(cars[k].model);
			cars[k].data = null;
		}
		GameObject obj = null;

		CarData data = null;

		// We can have a null card
		if (card != null) {
			string name = card.Name;

			data = GameData.Find<CarData>(name);
			if (data != null) {
				obj = (GameObject)data.prefab;
			} else {
				Debug.LogError("Unable to locate a valid car data prefab for car " + card.Name);
			}
		}

		if (obj != null) {
			Vector3 pos = anchors[k].transform.position;
			Quaternion rot = anchors[k].transform.rotation;
			Preview p = new Preview();
			p.data = data;
			p.model = Instantiate(obj, pos, rot) as GameObject;
			// Preview models are non-interactive, so we child them to the script
			p.model.transform.parent = gameObject.transform;

			// Enable hi-res textures if we're on the correct platform
			if( GenUtil.GetMemoryType() != GenUtil.EMemoryType.SMALL ) {
				p.model.GetComponent<CarControl>().SetHiResTextures( card.Name );
			}

			// The preview is stripped: CarControl is disabled, and the listed components are
			// destroyed on the model and its active children.
			DisableComponent<CarControl>(p.model);
			RemoveComponent<Rigidbody>(p.model);
			RemoveComponent<Collider>(p.model);
			RemoveComponent<NavTracker>(p.model);
			RemoveComponent<AttackableObject>(p.model);

			EquipCar(k, p.model);

			cars[k] = p;

			FrameCar(p.model);
		}
	}

	private void FrameCar(GameObject carModel) {

		// get active viewframe (if any)
		string activeVF = string.Empty;
		// Name of the first enabled ViewFrame, recorded before all of them are disabled below.
		ViewFrame[] viewframes = (ViewFrame[]) FindObjectsOfType(typeof(ViewFrame));
		foreach (ViewFrame vf in viewframes) {
			if (vf.enabled) {
				activeVF = vf.name;
				break;
			}
		}

		// choose the matching viewframe
		string target = "car_select_view";
		if (isLoadout) {
			target = "loadout_view";
		}

		// make sure no other viewframes are enabled..
		foreach (ViewFrame vf in viewframes) {
			vf.enabled = false;
		}

		// enable target and transition
		GameObject x = GameObject.Find(target);
		// If the target object or its ViewFrame is missing, every ViewFrame stays disabled.
		if (x != null) {
			ViewFrame vf = x.GetComponent<ViewFrame>();
			if (vf != null) {
				vf.TargetCamera = this.viewCamera.GetComponent<Camera>();
				vf.TargetObject = carModel;
				vf.enabled = true;

				// Transition(false, false) is used when no frame was active or the same frame
				// stays; Transition(true, true) when switching from another frame.
				if (string.IsNullOrEmpty(activeVF)) {
					vf.Transition(false, false);
				}
				else if (activeVF == target) {
					vf.Transition(false, false);
				}
				else {
					vf.Transition(true, true);
				}
			}
		}
	}

	//
	// Interface
	//

	public void SetCameraView(CameraView view) {
		if (cars == null || cars.Length == 0) {
			GetCurrentCars();
		}

		switch (view) {
		case CameraView.Car:
			ViewCar(false);
			break;

		case CameraView.Loadout:
			ViewCar(true);
			break;

		case CameraView.Mission:
			ChangeView(missionCamera);
			break;

		case CameraView.Store:
			ChangeView(storeCamera);
			break;

		case CameraView.Collection:
			ChangeView(collectionCamera);
			break;

		default:
			Debug.LogWarning("Unsupported CameraView (" + view + ")");
			break;
		}

		// Play audio matching camera view
		GUIAudio.PlayAudioClip(cameraAudio[(int)view]);

		// Remember our current view
		cameraView = view;
	}

	// 1. Check and clean up if our environment model is somehow different from inventory
	// 2. Show car
	public void GetCurrentCars() {
		int k = 0;
		if (cars != null && cars[k] != null && cars[k].model != null) {
			GameObject.Destroy(cars[k].model);
		}
		// A fresh five-slot array drops any earlier Preview; UpdateCar then fills slot 0 from
		// loadout[0].
		cars = new Preview[5];
		UpdateCar();
	}

	public void UpdateSlots() {
		EquipCar(Profile.CurrentCar, cars[Profile.CurrentCar].model);
		FrameCar(cars[Profile.CurrentCar].model);
	}

	private void EquipWeapon(int carIndex, WeaponManagerScript wm, ItemSlot slot) {
		// Mounts only if the loadout's car supports the slot; the ItemSlot.Car entry must hold a
		// card.
		Inventory.Card card = loadout[(int) ItemSlot.Car];
		if (card.GetData<CarData>().HasSlot(slot)) {
			EquipWeapon(carIndex, wm, loadout[(int)slot]);
		}
	}

	private void EquipWeapon(int carIndex, WeaponManagerScript wm, Inventory.Card card) {
		// The card must name a known ItemData. Whatever sits in the card's slot is removed before
		// the new weapon is switched in.
		if (card != null && GameData.Find<ItemData>(card.Name) != null) {
			wm.RemoveWeaponAtSlot(card.ItemSlot);
			wm.switchToWeapon(card, true);
			// As the preview's CarControl: shown, not targeting (there are no characters here).
			DisableComponent<WeaponBaseScript>(wm.gameObject);
		}
	}

	public void UnequipWeapon(ItemSlot slot) {
		loadout[(int) slot] = null;
		GameObject obj = cars[Profile.CurrentCar].model;
		EquipCar(Profile.CurrentCar, obj);
	}
	
	public void EquipWeapon(Inventory.Card card) {
		if (card == null) {
			return;
		}

		loadout[(int) card.ItemSlot] = card;
		WeaponManagerScript wm = cars[Profile.CurrentCar].model.GetComponent<WeaponManagerScript>();
		EquipWeapon (Profile.CurrentCar, wm, card);
	}

	private void EquipCar(int carIndex, GameObject obj) {
		WeaponManagerScript wm = obj.GetComponent<WeaponManagerScript>();
		if (wm != null) {
			// All weapons are destroyed and the four weapon slots are re-mounted from loadout; a
			// model without a WeaponManagerScript gets none.
			wm.DestroyAllWeapons();
			EquipWeapon(carIndex, wm, ItemSlot.Front);
			EquipWeapon(carIndex, wm, ItemSlot.Hood);
			EquipWeapon(carIndex, wm, ItemSlot.Top);
			EquipWeapon(carIndex, wm, ItemSlot.Side);
		}
	}

	public void SetCarMaterial(int carIndex, Material material) {
		GameObject obj = cars[carIndex].model;
		MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mesh in meshes) {
			mesh.material = material;
		}
	}

	public void SetCarShader(int carIndex, Shader shader) {
		GameObject obj = cars[carIndex].model;
		MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer mesh in meshes) {
			mesh.material.shader = shader;
		}
	}

	/// <summary>
	/// The slot picks mount names from ItemMountLocation enum names, two each for Hood and Side;
	/// any other slot yields none and nothing changes. Weapons under each child whose name matches
	/// exactly get the shader.
	/// </summary>
	public void SetWeaponShader(int carIndex, ItemSlot slot, Shader shader) {
		GameObject obj = cars[Profile.CurrentCar].model;
		List<string> slotMounts = new List<string>();
		switch (slot) {
		case ItemSlot.Front:
			slotMounts.Add(ItemMountLocation.AttachPointFront.ToString());
			break;

		case ItemSlot.Hood:
			slotMounts.Add(ItemMountLocation.AttachPointHoodLeft.ToString());
			slotMounts.Add(ItemMountLocation.AttachPointHoodRight.ToString());
			break;

		case ItemSlot.Top:
			slotMounts.Add(ItemMountLocation.AttachPointRoof.ToString());
			break;

		case ItemSlot.Side:
			slotMounts.Add(ItemMountLocation.AttachPointLeft.ToString());
			slotMounts.Add(ItemMountLocation.AttachPointRight.ToString());
			break;
		}

		foreach (string mount in slotMounts) {
			Transform[] transforms = obj.GetComponentsInChildren<Transform>();
			foreach (Transform item in transforms) {
				if (item.name != mount) {
					continue;
				}

				WeaponBaseScript[] allScripts = item.GetComponentsInChildren<WeaponBaseScript>();
				foreach (WeaponBaseScript script in allScripts) {
					MeshRenderer[] meshes = script.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer mesh in meshes) {
						mesh.material.shader = shader;
					}
				}
			}
		}
	}

	public void SetWeaponMaterial(int carIndex, ItemSlot slot, Material material) {
		GameObject obj = cars[Profile.CurrentCar].model;
		List<string> slotMounts = new List<string>();
		switch (slot) {
		case ItemSlot.Front:
			slotMounts.Add(ItemMountLocation.AttachPointFront.ToString());
			break;

		case ItemSlot.Hood:
			slotMounts.Add(ItemMountLocation.AttachPointHoodLeft.ToString());
			slotMounts.Add(ItemMountLocation.AttachPointHoodRight.ToString());
			break;

		case ItemSlot.Top:
			slotMounts.Add(ItemMountLocation.AttachPointRoof.ToString());
			break;

		case ItemSlot.Side:
			slotMounts.Add(ItemMountLocation.AttachPointLeft.ToString());
			slotMounts.Add(ItemMountLocation.AttachPointRight.ToString());
			break;
		}

		foreach (string mount in slotMounts) {
			Transform[] transforms = obj.GetComponentsInChildren<Transform>();
			foreach (Transform item in transforms) {
				if (item.name != mount) {
					continue;
				}

				WeaponBaseScript[] allScripts = item.GetComponentsInChildren<WeaponBaseScript>();
				foreach (WeaponBaseScript script in allScripts) {
					MeshRenderer[] meshes = script.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer mesh in meshes) {
						mesh.material = material;
					}
				}
			}
		}
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the components still exist for the rest of
	/// this frame.
	/// </summary>
	private void RemoveComponent<T>(GameObject obj) where T : Component {
		Component[] comps = obj.GetComponentsInChildren<T>();
		if (comps != null) {
			foreach (Component comp in comps) {
				Destroy(comp);
			}
		}
	}

	private void DisableComponent<T>(GameObject obj) where T : MonoBehaviour {
		MonoBehaviour[] comps = obj.GetComponentsInChildren<T>();
		if (comps != null) {
			foreach (MonoBehaviour comp in comps) {
				comp.enabled = false;
			}
		}
	}

	public void ChangeView(GameObject target) {
		ChangeView(target, false);
	}

	/// <summary>
	/// The target object's world pose becomes the camera target. A non-immediate move tweens from
	/// the current pose using the last field-of-view pair and passes tween / tweenRate (0.5 at rate
	/// 2) to BriteviaCore.LockInput.
	/// </summary>
	public void ChangeView(GameObject target, bool immediate) {
		cameraPosition = target.transform.position;
		cameraEulers = target.transform.eulerAngles;

		if (immediate) {
			tween = 0f;
			viewCamera.transform.position = cameraPosition;
			viewCamera.transform.eulerAngles = cameraEulers;
		}
		else {
			tween = 1f;
			tweenPos[0] = viewCamera.transform.position;
			tweenRot[0] = viewCamera.transform.eulerAngles;
			BriteviaCore.LockInput(tween / tweenRate);
		}

		if (ViewFrame.Active) {
			ViewFrame.Active = false;
		}
	}

	public bool ViewCar() {
		return ViewCar(false);
	}

	public bool ViewCar(bool loadoutView) {
		int index = 0;
		// test alts
		bool transitionFrames = true;
		// Frame transitions run only when coming from a view other than None, Car or Loadout, such
		// as Mission or Store.
		if (cameraView == CameraView.None) {
			transitionFrames = false;
		}
		if (cameraView == CameraView.Car) {
			transitionFrames = false;
		}
		if (cameraView == CameraView.Loadout) {
			transitionFrames = false;
		}
		// Returns false, leaving the camera untouched, when slot 0 has no Preview, no model or no
		// child Camera; that Camera supplies the target field of view.
		if (index < 0 || cars == null || index >= cars.Length) {
			return false;
		}
		if (cars[index] == null) {
			return false;
		}

		// verify can tween to that position then
		GameObject obj = cars[index].model;
		if (!obj) {
			return false;
		}

		Camera leadCam = obj.GetComponentInChildren<Camera>();
		if (!leadCam) {
			return false;
		}

		currentCar = index;

		tween = 1f;
		tweenPos[0] = viewCamera.transform.position;
		tweenRot[0] = viewCamera.transform.eulerAngles;
		Camera viewCam = viewCamera.GetComponent<Camera>();
		if (viewCam != null) {
			tweenFov[0] = viewCam.fov;
		}
		else {
			tweenFov[0] = 60f;
		}

		Bounds total = GetCarBounds();
		// The focus is the centre of the renderer bounds, raised or lowered to the height of the
		// AttachPointFront child.
		cameraFocus = total.center;

		// find front attach point
		GameObject front = GenUtil.findChild(obj, "AttachPointFront");
		cameraFocus.y = front.transform.position.y;

		Vector3 v = GetViewOffset(loadoutView);
		if (loadoutView) {
			// The per-car extra distance replaces the generic one unless it is zero; the chosen
			// value is added along the offset direction.
			float fov = Selection.data.garageCam_loadoutExtraCamDist != 0f ? Selection.data.garageCam_loadoutExtraCamDist : GameData.GenericGameData.garageCam_loadoutExtraCamDist;
			v = v + (v.normalized * fov);

			// The focus moves forward by the larger horizontal half-extent times the generic
			// percent, plus any per-car extra; extents of 2 and 1 with 0.25 move it 0.5.
			float magAdd = Mathf.Max(total.extents.x, total.extents.z);

			// move in forward direction to prevent seeing back of car
			float percentForward = GameData.GenericGameData.garageCam_loadoutViewFocusPercentForward;
			cameraFocus += obj.transform.forward * magAdd * percentForward;
			if (Selection.data.garageCam_loadoutExtraDistForward != 0f) {
				cameraFocus += obj.transform.forward * Selection.data.garageCam_loadoutExtraDistForward;
			}

			cameraFocus.y += GameData.GenericGameData.garageCam_loadoutViewFocusYOffset + Selection.data.garageCam_loadoutViewFocusYOffset;

			cameraPosition = cameraFocus + v;
			cameraPosition.y += GameData.GenericGameData.garageCam_loadoutViewCamYOffset + Selection.data.garageCam_loadoutViewCamYOffset;

			tweenFov[1] = 70f;
		}
		else {
			v = v + (v.normalized * (GameData.GenericGameData.garageCam_orbitExtraCamDist + Selection.data.garageCam_orbitExtraCamDist));

			cameraFocus.y += GameData.GenericGameData.garageCam_orbitViewYOffset + Selection.data.garageCam_orbitViewYOffset;
			cameraPosition = cameraFocus + v;
			cameraPosition.y += GameData.GenericGameData.garageCam_orbitViewCamYOffset + Selection.data.garageCam_orbitViewCamYOffset;
		}

		if (!loadoutView) {
			// Orbit shifts the focus sideways along viewCamera's current right axis before the
			// look rotation is taken, so the car sits off-centre.
			Vector3 shift = GameData.GenericGameData.garageCam_orbitShift * viewCamera.transform.right;
			cameraFocus.x += shift.x;
			cameraFocus.z += shift.z;
		}

		Quaternion look = Quaternion.LookRotation(cameraFocus - cameraPosition);
		cameraEulers = look.eulerAngles;

		if (loadoutView) {
			// Loadout shifts the position after the look rotation, so the camera slides sideways
			// and keeps its direction.
			Vector3 shift = GameData.GenericGameData.garageCam_loadoutShift * viewCamera.transform.right;
			cameraPosition.x += shift.x;
			cameraPosition.z += shift.z;
		}

		tweenFov[1] = leadCam.fov;

		// boost
		doStartPositionMove = 0;
		if (loadoutView) {
			// When MathUtil.RotationDir between the start yaw and target yaw exceeds 135 in size,
			// the tween's start point drifts toward its sign.
			float dir = MathUtil.RotationDir(tweenRot[0].y, cameraEulers.y);
			if (Mathf.Abs(dir) > 135f) {
				doStartPositionMove = (dir > 0f) ? 1 : -1;
			}
		}

		Profile.CurrentCar = index;
		isLoadout = loadoutView;

		FrameCar(obj);

		if (transitionFrames) {
			if (!ViewFrame.Active) {
				ViewFrame.Active = true;
				ViewFrame.Reset(true);
			}
		}

		return true;
	}

	private Vector3 GetViewOffset(bool loadoutView) {
		// Construct the offset
		GameObject obj = CurrentCar;
		if (!obj) {
			return new Vector3(1f, 2f, 3f);
		}
		
		// Yaw is the car's yaw minus the generic and per-car offsets. Pitch is replaced by the
		// negated view angles, so positive angles tilt forward upward and put the camera above the
		// focus.
		Vector3 ea = obj.transform.eulerAngles;
		if (loadoutView) {
			ea.y += -GameData.GenericGameData.garageCam_loadout_yawOffset - Selection.data.garageCam_startPos_yawOffset;
			ea.x = -GameData.GenericGameData.garageCam_loadout_viewAngle - Selection.data.garageCam_startPos_viewAngle;
		}
		else {
			ea.y += -GameData.GenericGameData.garageCam_orbit_yawOffset - Selection.data.garageCam_startPos_yawOffset;
			ea.x = -GameData.GenericGameData.garageCam_orbit_viewAngle - Selection.data.garageCam_startPos_viewAngle;
		}
		
		Quaternion rot = Quaternion.Euler(ea);
		Vector3 dir = rot * Vector3.forward;

		// The offset length is the car's larger horizontal half-extent; extents of (1.2, 0.8, 2.5)
		// give 2.5.
		float size = GetCarSize();
		dir *= size;
		
		return dir;
	}

	private Bounds GetCarBounds() {
		GameObject car = CurrentCar;
		if (!car) {
			return default(Bounds);
		}

		Bounds total = new Bounds();

		Renderer[] allRenderers = car.GetComponentsInChildren<Renderer>();
		bool boundsFound = false;
		for (int i = 0; i < allRenderers.Length; i++) {
			Bounds b = allRenderers[i].bounds;
			// Renderers with a zero centre or zero extents are skipped; if none remain, the result
			// is an empty Bounds at the origin.
			if (b.center == Vector3.zero || b.extents == Vector3.zero) {
				continue;
			}
			if (!boundsFound) {
				total = b;
				boundsFound = true;
			}
			else {
				total.Encapsulate(b);
			}
		}

		return total;
	}

	private float GetCarSize() {
		Bounds total = GetCarBounds();
		return Mathf.Max(total.extents.x, total.extents.z);
	}

	public void ChangeCar(int delta) {
		// The index wraps around the array: with five slots, index 0 and delta -1 give 4.
		int index = currentCar;

		for (int tries = 0; tries < cars.Length; tries++) {
			index += delta;
			if (index < 0) {
				index += cars.Length;
			}
			if (index >= cars.Length) {
				index -= cars.Length;
			}
			if (ViewCar()) {
				break;
			}
		}
	}

	public void UpdateCurrentCar() {
		UpdateCurrentCar(false, true);
	}

	public void UpdateCurrentCar(bool loadoutView) {
		UpdateCurrentCar(loadoutView, true);
	}

	public void UpdateCurrentCar(bool loadoutView, bool viewCar) {
		UpdateCar();
		if (viewCar) {
			ViewCar(loadoutView);
		}
	}

	public void UpdateCurrentCar(Inventory.Card card, bool loadoutView, bool viewCar) {
		UpdateCar(card);
		if (viewCar) {
			ViewCar(loadoutView);
		}
	}

	/// <summary>
	/// Resets the profile and adds eight named cards, putting the first in car slot 0. It then
	/// calls UnequipAllSlots for car slots 0 to 4 and adds a card for every item.
	/// </summary>
	private void Cheat() {
		// start a new profile
		Profile.Reset();

		// Cheat all unlocked
		Inventory.Card card1 = Profile.Inventory.AddCard("Medium_01");
		Profile.Inventory.AddCard("Light_00");
		Profile.Inventory.AddCard("Light_02");
		Profile.Inventory.AddCard("Heavy_00");
		Profile.Inventory.AddCard("Medium_02");
		Profile.Inventory.AddCard("Light_01");
		Profile.Inventory.AddCard("Heavy_01");
		Profile.Inventory.AddCard("Heavy_02");

		Profile.Inventory.SelectCarAt(0, card1);

		// reset the loadout
		for (int i = 0; i < 5; i++) {
			Profile.Inventory.UnequipAllSlots(i);
		}

		// Add all the items
		ItemData[] items = GameData.Items;
		foreach (ItemData itemData in items) {
			Profile.Inventory.AddCard(itemData.name);
		}		
	}

	public static bool Show(bool b) {
		if (Instance != null) {
			// With no instance or no child renderers this returns false and changes nothing;
			// otherwise every renderer and light under it is enabled or disabled to match b.
			Renderer[] renderers = Instance.GetComponentsInChildren<Renderer>();
			if (renderers.Length == 0) {
				return false;
			}

			foreach (Renderer x in renderers) {
				x.enabled = b;
			}

			Light[] lights = Instance.GetComponentsInChildren<Light>();
			foreach (Light x in lights) {
				x.enabled = b;
			}

			return true;
		}

		return false;
	}

	// just in case something got missed when cleaning up the prefab
	void OnEnable() {
		// deactivate all cameras except the main one
		Camera[] cams = this.gameObject.GetComponentsInChildren<Camera>();
		foreach (Camera cam in cams) {
			if (cam.gameObject.tag != "MainCamera") {
				cam.gameObject.active = false;
			}
		}
	}
}
