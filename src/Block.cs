/*
 * Runs one cell of the puzzle cube: its grid coordinates, its six pipe flags, its look, and the
 * layer rotation that a drag on it starts. A mouse press records the touched face, then Update
 * turns drag motion into rotation around the cube centre. It picks an axis once and asks the level
 * to attach the layer, and on release it snaps the angle to 90 degrees, recomputes integer
 * coordinates for itself and its child blocks, and detaches them. Pipe flags are kept per local
 * direction through the snapped orientation, so they turn with the block. Any connection change
 * runs refreshState, which resets type and meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Block : MonoBehaviour {
	public enum Directions {
		Forward, Backward, Right, Left, Up, Down, Unknown
	}
	public enum BlockAxis {
		X, Y, Z, None
	}
	public enum BlockState {
		Default, Highlighted, GreyedOut, Deselected, Selected, Rotate, BlockStateCount
	}
	public enum BlockType {
		Empty, Path, Exit, Entrance
	}

	[HideInInspector]
	public Level level;
	public Material materialDefault;
	public Material materialHighlighted;
	public Material materialSelected;
	public Material materialGreyedOut;
	public Material materialSurface;
	public Material materialOccupied;
	public Material materialBoundary;
	public Material materialValidConnection;
	public Material materialNoConnection;
	public Material materialInvalid;
	/// <summary>
	/// Written only by checkValidity, which returns early for Empty blocks, so an empty block keeps
	/// whatever value it last had.
	/// </summary>
	public bool hasValidConnections = false;
	public TextMesh metaText;
	public ParticleSystem effects;
	
	/// <summary>
	/// Start reassigns this through the state property so setType runs once at startup.
	/// </summary>
	private BlockState _state = BlockState.Deselected;
	public int x = 0;
	public int y = 0;
	public int z = 0;
	/// <summary>
	/// Coordinates before the latest snap; didChangePosition compares them with x, y, z.
	/// </summary>
	private int oldx = 0;
	private int oldy = 0;
	private int oldz = 0;
	public int UID;
	public Vector3 boxSize = Vector3.one;
	/// <summary>
	/// World spacing between cells, so world x = x * blockLength (x = 2, length 4 gives 8); Update
	/// copies level.blockLength whenever the two differ.
	/// </summary>
	public float blockLength = 4f;
	
	[System.Serializable]
	public class BlockData {
		public int x, y, z;
		public bool[] connections = new bool[ 6 ];

	}
	/// <summary>
	/// Slots may be null; only the non-null ones are checked, and a neighbour's pipe slot comes
	/// from its offset, not from its index here.
	/// </summary>
	public Block[] neighbours = new Block [ 6 ];
	/// <summary>
	/// Indexed by (int)Directions in the block's local frame; Unknown is never stored because
	/// gotConnectedTo and hasConnection stop on it.
	/// </summary>
	public bool[] connections = new bool[ 6 ];

	private bool _disabled = false;
	private bool _highlighted = false;
	private BlockType _type = BlockType.Empty;

	private bool _selected = false;
	private Vector3 _lastTouchPos;
	private Vector3 _dragStart;
	/// <summary>
	/// Pixels; Start squares it once (20 becomes 400) so it can be compared with sqrMagnitude
	/// without a square root.
	/// </summary>
	private float _minDragDistance = 20.0f;

	public BlockAxis activeAxis = BlockAxis.None;
	public float lastRotationAngle = 0;
	/// <summary>
	/// Degrees added by updateRotation during the current drag or animation; releaseBlock snaps
	/// with it, then clears it.
	/// </summary>
	private float rotAngle = 0;
	public Vector3 rotation = Vector3.zero;
	private bool _isAnimating = false;
	/// <summary>
	/// Set by rotateLayerAnimated; animatedRotationSpeed below is in degrees per second.
	/// </summary>
	private float targetRotation = 0;
	private float animatedRotationSpeed = 0;

	public Vector3 loc = Vector3.zero;
	private LineRenderer lineGrid;
	
	public GameObject[] pipes;

	public GameObject connector;

	public GameObject placeholder;
	public GameObject entrance;
	public GameObject exit;
	public GameObject surface;
	/// <summary>
	/// Boundary blocks cannot be dragged, are hidden when empty below the top layer, and turn into
	/// Entrance or Exit instead of Path.
	/// </summary>
	public bool isBoundaryBlock = false;
	private Vector3 rotationHandle = Vector3.zero;

	public float rotationSpeed = 2.0f;

	private Vector3 pos = Vector3.zero;
	private Vector3 _lastRotationOrigin = Vector3.zero;
	/// <summary>
	/// Snapped rotation used to map world offsets into local pipe directions, and local directions
	/// back to world ones.
	/// </summary>
	private Quaternion orientation = Quaternion.identity;

	public BlockType type {
		get {
			return _type;
		} 
		set {
			setType(value);
		}
	}

	public BlockState state {
		get {
			return _state;
		} 
		set {
			_state = value;
			// Reapplies the current type so its objects and pipe material are set again; the
			// placeholder material is not touched.
			setType(_type);
		}
	}

	public BlockState selectionState {
		get {
			return _state;
		} 
		set {
			setSelectionState(value);
		}
	}

	public bool highlighted {
		get {
			return _highlighted;
		} 
		set {
			_highlighted = value;
			highlight(value);
		}
	}

	public bool disabled {
		set {
			_disabled = value;
			// Turning the collider off also stops the OnMouse callbacks; OnEnable reapplies the
			// stored value.
			GetComponent<BoxCollider>().enabled = !value;
		}
	}

	public bool isAnimating {
		get {
			return _isAnimating;
		} 
		set {
			_isAnimating = value;
		}
	}

	Color surfaceColor;
	bool levelStarted = false;
	float levelStartTime = 0.0f;
	float surfaceFadeDuration = 1.5f;

	// Use this for initialization
	void Start () {
		state = _state;
		// Squaring here relies on Start running only once per block.
		_minDragDistance *= _minDragDistance;
		boxSize = GetComponent<BoxCollider>().size;

		updatePosition();

		if (metaText) {
			metaText.text = "" + UID;
		}

		GameObject obj = new GameObject();
		obj.transform.parent = transform;
		lineGrid = obj.AddComponent<LineRenderer>();
		lineGrid.enabled = false;

		surface.renderer.material = materialSurface;
		surfaceColor = surface.renderer.material.color;

		effects.Stop();
		checkValidity();
		updateMesh();
		// Does nothing until onStartLevel has set levelStarted.
		fadeSurface();
	}

	void OnEnable() {
		disabled = _disabled;
	}

	public void onStartLevel() {
		levelStartTime = Time.time;
		levelStarted = true;
	}

	public void fadeSurface() {
		if (!levelStarted) {
			return;
		}
		
		if (surfaceColor.a  > 0 && isBoundaryBlock && type != BlockType.Exit) {
			// Alpha falls linearly from 1: 0.75 s after the start it is 1 - 0.75 / 1.5 = 0.5, and
			// it stops changing once it is zero or below.
			surfaceColor.a = 1 - (Time.time - levelStartTime) / surfaceFadeDuration;
			surface.renderer.material.color = surfaceColor;
		}
	}

	public void animate() {
		if (type == BlockType.Exit) {
			effects.Play();
		}
	}

	public void updatePosition() {
		pos.x = x * blockLength;
		pos.y = y * blockLength;
		pos.z = z * blockLength;
		transform.position = pos;
	}

	public Vector3 getPosition() {
		return new Vector3(x * blockLength, y * blockLength, z * blockLength);
	}

	public Vector3 getLocation() {
		return new Vector3(x, y, z);
	}

	public int getIndexOfAxis(BlockAxis axis) {
		switch (axis) {
		case BlockAxis.X:
			return x;
		case BlockAxis.Y:
			return y;
		case BlockAxis.Z:
			return z;
		default:
			return 0;
		}
	}

	bool isInnerBlock() {
		int size = level.cubeSize;
		// True when any one coordinate lies strictly inside the range; for size 3, (1,0,0) is
		// inner and (0,0,2) is not.
		return (x > 0 && x < size - 1) || (y > 0 && y < size - 1) || (z > 0 && z < size - 1);
	}

	void Update() {
		if (level.blockLength != blockLength) {
			blockLength = level.blockLength;
			updatePosition();
		}

		metaText.gameObject.SetActive( level.showGridNumbers );
		fadeSurface();

		// While paused, a running animation still finishes, but new drags are ignored.
		if (level.isPaused && !isAnimating) {
			return;
		}
		if (isAnimating) {
			animateBlock();
		} else if (_selected && Input.GetMouseButton(0) && level.dragging() && !isBoundaryBlock) {
			checkRotationDrag();
		} 
	}

	void animateBlock() {
		float delta = Time.deltaTime * animatedRotationSpeed;
		updateRotation(delta, axisToVector(activeAxis));
		
		// With 90 degrees over 0.5 s the rate is 180 degrees per second; the frame that passes the
		// target stops it, and releaseBlock snaps away any overshoot.
		if ((animatedRotationSpeed > 0 && rotAngle >= targetRotation) ||
		    (animatedRotationSpeed < 0 && rotAngle < targetRotation)) {
			isAnimating = false;
			releaseBlock();
		}
	}

	void checkRotationDrag() {
		Vector3 touchPos = Input.mousePosition;
		
		if (activeAxis == BlockAxis.None) {
			Vector3 distance = (_dragStart - touchPos);
			// The threshold applies only before an axis is chosen; a 15 px move gives 225 < 400
			// and is ignored.
			if (distance.sqrMagnitude < _minDragDistance) {
				return;
			}
		}

		// A second touch or a held right button flips the vertical axis between X and Z.
		bool shiftKey;
		if (Input.touchSupported) {
			shiftKey = Input.touches.Length > 1;
		} else {
			shiftKey = Input.GetMouseButton(1);
		}
		
		Vector3 offset = touchPos - _lastTouchPos;
		Vector3 center = level.cubeWorldCenter();
		// Stored before the zero check so the next frame measures from this position.
		_lastTouchPos = touchPos;
		
		if (offset.sqrMagnitude <= 0) {
			return;
		}
		if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y)) {
			//Horizontal direction
			if (activeAxis == BlockAxis.None) {
				activeAxis = BlockAxis.Y;
				level.attachBlocks(this, activeAxis);
				//Clear the attached vector since we've changed direction
				dragHandle = Vector3.zero;
			}
		} else {
			//Vertical direction
			if (activeAxis == BlockAxis.None) {
				//If the touched side is the column is < 0.5 on the normal vector
				//then we are rotationg in the Z direction
				//else we are rotating in the X direction
				activeAxis = Mathf.Abs(touchedSideNormal.x) > 0.5f ? BlockAxis.X : BlockAxis.Z;

				//If we are actually down in the center of the cube
				//then we should rotate in the opposite axis as the side
				//we touched switching between X and Z
				if (isInnerBlock() || shiftKey) {
					activeAxis = activeAxis == BlockAxis.X ? BlockAxis.Z : BlockAxis.X;
				}
				level.attachBlocks(this, activeAxis);
				dragHandle = Vector3.zero;
			}
		}

		Vector3 normal = axisToVector(activeAxis);

		if (activeAxis == BlockAxis.Y) {
			// The drag plane passes through this block's layer, raised half a block for Y.
			center.y = getPosition().y + 0.5f * blockLength;
		} else if (activeAxis == BlockAxis.X) {
			center.x = getPosition().x;
		} else if (activeAxis == BlockAxis.Z) {
			center.z = getPosition().z;
		}

		float delta = 0;

		// On a side face (more than 45 degrees from up), horizontal drags turn the layer directly:
		// 100 px right on a 2048-wide screen gives offsetX 50 and delta -50 degrees.
		if(activeAxis == BlockAxis.Y) {
			float ang = Vector3.Angle(normal, touchedSideNormal);
			if(ang > 45f) {
				float offsetX = offset.x/Screen.width * 1024;
				float offsetY = offset.y/Screen.height * 768;
				delta = (activeAxis == BlockAxis.Y) ? -offsetX : offsetY;
				updateRotation(delta, normal);
				return;
			}
		}

		dragCenter = center;
		// The angle between successive hits on this plane, measured from the centre, is the
		// rotation for this frame.
		Plane plane = dragPlane = new Plane(normal, center);
		Ray r = Camera.main.ScreenPointToRay(touchPos);
		
		float enter;
		// A ray that does not meet the plane leaves the handle and rotation unchanged this frame.
		if (plane.Raycast(r, out enter)) {
			Vector3 isect = r.GetPoint(enter);
			Vector3 newDragHandle = isect - center;
			
			if (Vector3.zero != dragHandle) {
				//Get the angle
				delta = Vector3.Angle(dragHandle, newDragHandle);

				//Get the cross-product
				Vector3 cross = Vector3.Cross(dragHandle, newDragHandle);
				
				//Correct signs
				if (activeAxis == BlockAxis.Y && cross.y < 0) {
					// The sign comes from the cross product along the axis: a handle going from
					// (1,0,0) to (0,0,1) on Y gives an angle of 90 and cross.y of -1, so delta is
					// -90.
					delta *= -1;
				} else if (activeAxis == BlockAxis.X && cross.x < 0) {
					delta *= -1;
				} else if (activeAxis == BlockAxis.Z && cross.z < 0) {
					delta *= -1;
				}

				updateRotation(delta, normal);
			}
			dragHandle = newDragHandle;
		}
	}

	Vector3 touchedSideNormal;
	void _OnBlockTouched () {
		RaycastHit info;
		
		//Check which column we clicked
		Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
		// If the ray hits nothing, touchedSideNormal keeps the normal from the previous press.
		if (Physics.Raycast(r, out info)) {
			touchedSideNormal = info.normal;
		}
	}

	void updateRotation(float delta, Vector3 axis) {
		// Rotates around the cube's world centre on a world axis; child blocks move with this
		// transform.
		transform.RotateAround(level.cubeWorldCenter(), axis, delta);
		rotAngle += delta;
	}

	Vector3 dragCenter;
	/// <summary>
	/// Kept only so OnDrawGizmos can show the last drag.
	/// </summary>
	Plane dragPlane;
	Vector3 dragHandle = Vector3.zero;

	public void connectTo(Block other) {
		if (other == this) {
			return;
		}
		// A link that already exists on both sides is removed, so calling this again toggles it.
		if (isValidConnection(other)) {
			breakConnection(other);
			return;
		}

		Vector3 location = getLocation();
		Vector3 otherLocation = other.getLocation();

		Vector3 offset = otherLocation - location;
		// Only face neighbours pass; a diagonal offset such as (1,1,0) has length 1.41 and is
		// rejected.
		if (offset.magnitude > 1) {
			return ;
		}

		gotConnectedTo(other, offsetToDirection(offset));
		// Each side turns the offset through its own orientation, so both store the pipe facing
		// the other.
		other.gotConnectedTo(this, other.offsetToDirection(-offset));
		
		Debug.Log ("Connected [" + UID + "] to Block [" + other.UID + "] :" + offset);
	}

	protected void gotConnectedTo(Block other, Directions fromDirection) {
		if (fromDirection == Directions.Unknown) {
			return;
		}
		// Set before the flag, but refreshState then works the type out again from the pipe count.
		type = BlockType.Path;
		connections[ (int) fromDirection ] = true;

		Debug.Log ("Block [" + UID + "] connected from Direction: " + fromDirection.ToString());

		refreshState();
	}

	public bool isEmpty() {
		return (BlockType.Empty == type);
	}
 
	public void breakConnection(Block other) {
		Vector3 location = getLocation();
		Vector3 otherLocation = other.getLocation();
		
		Vector3 offset = otherLocation - location;

		Directions fromDirection = offsetToDirection(offset);
		Directions fromOtherDirection = other.offsetToDirection(-offset);
		
		connections[ (int) fromDirection ] = false;
		other.connections[ (int) fromOtherDirection ] = false;
		
		// Both blocks refresh, so either may go back to Empty when its last pipe is removed.
		refreshState();
		other.refreshState();
		
		Debug.Log ("Block [" + UID + "] disconnected from [" + other.UID + "]");
	}

	Directions offsetToDirection(Vector3 offset) {
		// The inverse turns a world offset into the local frame: with a 90-degree Y orientation,
		// world (1,0,0) becomes local (0,0,1), Forward. The 0.5 margin absorbs float error, and z
		// is tested before x and y.
		offset = Quaternion.Inverse(orientation) * offset;
		float epsilon = 0.5f;
		if (offset.z > epsilon) {
			return Directions.Forward;
		}
		if (offset.z < -epsilon) {
			return Directions.Backward;
		}

		if (offset.x > epsilon) {
			return Directions.Right;
		}
		if (offset.x < -epsilon) {
			return Directions.Left;
		}

		if (offset.y > epsilon) {
			return Directions.Up;
		}
		if (offset.y < -epsilon) {
			return Directions.Down;
		}
		return Directions.Unknown;
	}

	//Checks if current configuration is valid
	//for serving as a maxe
	public bool checkValidity() {
		//return true if it's empty
		if (type == BlockType.Empty) {
			// Empty blocks count as valid.
			return true;
		}

		hasValidConnections = checkAllConnections() && checkLeaks();
		return hasValidConnections;
	}

	bool checkAllConnections() {
		bool allValid = true;
		Directions fromDirection = Directions.Unknown;
		for (int i = 0; i < neighbours.Length; i++) {
			if (null != neighbours[i]) {
				if (isBrokenConnection(neighbours[i], ref fromDirection)) {
					// Colours the pipe facing each neighbour: invalid if this side has a pipe
					// there and the neighbour has none facing back.
					pipes[ (int) fromDirection ].renderer.material = materialInvalid;
					allValid = false;
				} else {
					pipes[ (int) fromDirection ].renderer.material = materialOccupied;
				}
			}
		}
		return allValid;
	}

	bool checkLeaks() {
		int minConnNecessary = 0;
		if (type == BlockType.Path) {
			// A path piece needs two pipes to pass through; an entrance or exit needs one. A Path
			// with one pipe turns all pipes invalid.
			minConnNecessary = 2;
		} else if (type == BlockType.Entrance || type == BlockType.Exit) {
			minConnNecessary = 1;
		}
		
		if (possibleConnectionsCount() < minConnNecessary) {
			setMaterial(materialInvalid);
			return false;
		}
		
		return true;
	}

	public bool isValidConnection(Block other) {
		Vector3 location = getLocation();
		Vector3 otherLocation = other.getLocation();
		
		Vector3 offset = otherLocation - location;
		Directions fromDirection = Directions.Unknown;
		// Both sides must have a pipe facing each other; the shared ref only receives the last
		// direction.
		if (hasConnection(offset, ref fromDirection) && 
		    other.hasConnection(-offset, ref fromDirection)) {
			return true;
		}
		return false;
	}

	public bool isBrokenConnection(Block other, ref Directions dir) {
		Vector3 location = getLocation();
		Vector3 otherLocation = other.getLocation();
		
		Vector3 offset = otherLocation - location;
		bool hasConn = hasConnection(offset, ref dir);
		Directions otherDirections = Directions.Unknown;
		if (hasConn && !other.hasConnection(-offset, ref otherDirections)) {
			return true;
		}
		return false;
	}

	bool hasConnection(Vector3 offset, ref Directions dir) {
		
		dir = offsetToDirection(offset);
		if (dir == Directions.Unknown ) {
			return false;
		}
		return connections[ (int) dir ];
	}

	public int possibleConnectionsCount() {
		int count = 0;
		for (int i = 0; i < connections.Length; i++) {
			if (connections [i]) {
				count ++;
			}
		}
		return count;
	}

	public int neighboursCount() {
		int count = 0;
		for (int i = 0; i < neighbours.Length; i++) {
			if (null != neighbours[i]) {
				count ++;
			}
		}
		return count;
	}

	public int connectedNeighboursCount() {
		// Counts the neighbours that pipes link to this block.
		int count = 0;
		for (int i = 0; i < neighbours.Length; i++) {
			if (null != neighbours[i] && isValidConnection(neighbours[i])) {
				count ++;
			}
		}
		return count;
	}

	bool hasCorner(int conns) {
		bool x_consistency = false, y_consistency = false, z_consistency = false;
	
		for (int i = 0; i < connections.Length; i++) {
			if (connections[i]) {
				// Passing true skips the orientation, so the axes tested are the block's local
				// ones.
				Vector3 dir = directionToVector((Directions)i, true);
				if (!x_consistency) {
					x_consistency = (dir.x != 0);
				}
				if (!y_consistency) {
					y_consistency = (dir.y != 0);
				}
				if (!z_consistency) {
					z_consistency = (dir.z != 0);
				}
			}
		}

		// With more than two pipes, all three axes must be used. Otherwise any two different axes
		// count: Forward with Right gives true, Forward with Backward false.
		if (conns > 2) {
			return x_consistency && y_consistency && z_consistency;
		} else if (x_consistency && y_consistency || 
		           x_consistency && z_consistency) {
			return true;
		}
		return y_consistency && z_consistency;
	}

	protected void setType(BlockType tp) {
		_type = tp;

		entrance.SetActive( false );
		exit.SetActive( false );
		// Everything type-specific is hidden first so that switching types never leaves an old
		// marker visible.
		effects.gameObject.SetActive( false );

		switch (tp) {
		case BlockType.Empty:
			bool show = true;
			// Empty boundary blocks below the top are hidden; those at y >= cubeSize stay visible.
			if (y < level.cubeSize) {
				show = !isBoundaryBlock;
			}
			gameObject.SetActive( show );
			setMaterial(materialDefault);
			break;
		case BlockType.Path:
			gameObject.SetActive( true );
			setMaterial(materialOccupied);
			if (isBoundaryBlock) {
				// Assigning through the property calls setType again, which stops there because
				// Entrance and Exit do not reassign.
				type = (y < level.cubeSize) ? BlockType.Entrance : BlockType.Exit;
			}
			break;
		case BlockType.Entrance:
			entrance.SetActive( true );
			break;
		case BlockType.Exit:
			exit.SetActive( true );
			effects.gameObject.SetActive( true );
			break;
		}
	}

	public void refreshState() {
		//Check if this block is connected to any other block

		int count = possibleConnectionsCount();

		// Any pipe makes a Path (or Entrance or Exit on the boundary); none makes it Empty.
		if (count > 0) {
			type = BlockType.Path;
		} else {
			type = BlockType.Empty;
		}

		updateMesh();
	}

	public void setSelectionState(BlockState st) {
		_state = st;
		// GreyedOut keeps the current placeholder material.
		if (st == BlockState.GreyedOut) {
		} else if (st == BlockState.Selected) {
			setBlockMaterial(materialSelected);
		} else {
			setBlockMaterial(materialDefault);
		}
	}

	void updateMesh()
	{
		int count = 0;

		// Surface blocks show no pipes, so count stays 0 and the connector is hidden.
		bool isSurfaceBlock = (y >= level.cubeSize && isBoundaryBlock);

		if (!isSurfaceBlock) {
			for (int i = 0; i < connections.Length; i ++) {
				pipes[i].SetActive(connections[i]);
				count += connections[i] ? 1 : 0;
			}
		}

		connector.SetActive(count > 1);

		// With cubeSize 3, a surface block at (1,3,2) shows its surface and one at (3,3,0) does
		// not.
		bool blockWithinSurface = (x >= 0 && z >= 0 && x < level.cubeSize && z < level.cubeSize);
		surface.SetActive(isSurfaceBlock && blockWithinSurface);
		if (!isSurfaceBlock && type != BlockType.Entrance) {
			placeholder.SetActive(true);
			placeholder.renderer.material = materialDefault;
		}
	}

	void setMaterial(Material mat) {
		// Colours all six pipes, including hidden ones.
		for(int i =0; i < connections.Length; i ++) {
			pipes[i].renderer.material = mat;
		}
	}

	void setBlockMaterial(Material mat) {
		placeholder.renderer.material = mat;
	}

	private void OnMouseOver() {
		level.onBlockEntered(this);
	}

	private void OnMouseExit() {
		level.onBlockExited(this);
	}

	private void OnMouseDown() {
		// While input is muted, both press and release are ignored, so no drag starts or ends.
		if (level.userInputMuted) {
			return;
		}
		_selected = true;
		// Both the threshold start and the per-frame offset start from the press position.
		_lastTouchPos = _dragStart = Input.mousePosition;
		_OnBlockTouched();
		level.onBlockSelected(this);
	}

	private void OnMouseUp() {
		if (level.userInputMuted) {
			return;
		}
		releaseBlock();
	}

	void releaseBlock() {
		_selected = false;
		// Snapping uses rotAngle before it is cleared, and the level is told only after the new
		// coordinates are set.
		snapActiveLayer(level.cubeCoordinateCenter(), activeAxis, rotAngle);
		level.onBlockReleased(this);
		activeAxis = BlockAxis.None;
		lastRotationAngle = rotAngle = 0;
	}

	public bool didChangePosition() {
		return (x != oldx || y != oldy || z != oldz);
	}

	protected void highlight(bool on) {
		setBlockMaterial(on ? materialHighlighted : materialDefault);
	}

	void snapActiveLayer (Vector3 origin, BlockAxis axis, float angle) {
		// Child blocks are snapped while still attached, then detached, and this block snaps last.
		foreach(Transform child in transform) {
			if (child.GetComponent<Block>()) {
				child.GetComponent<Block>().snap (origin, axis, angle);
			}
		}

		removeAttachedBlocks();
		snap(origin, axis, angle);
	}

	/// <summary>
	/// Turns a layer at once without a drag: coordinates are snapped, then the same quarter turn is
	/// added to each transform.
	/// </summary>
	public void rotateLayer(Vector3 origin, BlockAxis axis, float angle) {
		foreach(Transform child in transform) {
			if (child.GetComponent<Block>()) {
				child.GetComponent<Block>().snap (origin, axis, angle);				
				child.GetComponent<Block>().applyRotationOnAxis(angle, axis);
			}
		}
		
		removeAttachedBlocks();
		snap(origin, axis, angle);
		applyRotationOnAxis(angle, axis);
	}

	public void rotateLayerAnimated(Vector3 origin, BlockAxis axis, float angle, float duration) {
		activeAxis = axis;
		targetRotation = ( rotAngle + angle ) % 360;

		// For example, 90 degrees over 0.5 s gives 180 degrees per second; Update then calls
		// animateBlock each frame.
		animatedRotationSpeed = angle / duration;
		isAnimating = true;
	}
	
	protected void snap(Vector3 origin, BlockAxis axis, float angle) {
		// Rounds to quarter turns: 130 gives 90 and 40 gives 0. Mathf.Round sends halves to the
		// even number, so 45 gives 0 and 135 gives 180.
		angle = lastRotationAngle = Mathf.Round(angle / 90) * 90;
		
		loc.x = x;
		loc.y = y;
		loc.z = z;
		oldx = x;
		oldy = y;
		oldz = z;
		Vector3 delta = axisToVector(axis) * angle;
		// Turns grid coordinates about the origin: (2,0,1) around pivot (1,0,1) by 90 on Y gives
		// (1,0,0), and rounding removes float error.
		loc = RotatePointAroundPivot(loc, origin, delta);
		x = Mathf.RoundToInt(loc.x);
		y = Mathf.RoundToInt(loc.y);
		z = Mathf.RoundToInt(loc.z);
		loc.x = x;
		loc.y = y;
		loc.z = z;
		
		snapRotation();
	}

	void snapRotation() {
		Vector3 euler = transform.rotation.eulerAngles;
		
		// Each Euler angle goes to the nearest quarter turn, such as 89.7 to 90, so orientation
		// holds only exact grid rotations.
		float snapX = (Mathf.RoundToInt (euler.x / 90)) * 90;
		float snapY = (Mathf.RoundToInt (euler.y / 90)) * 90;
		float snapZ = (Mathf.RoundToInt (euler.z / 90)) * 90;

		rotation = new Vector3 (snapX, snapY, snapZ);
		orientation = Quaternion.Euler(rotation);
		transform.rotation = orientation;

		updatePosition();
	}

	void applyRotationOnAxis(float rot, BlockAxis axis, bool snap = true) {
		// By default the angle is rounded to a multiple of 90; the turn is about the block's own
		// pivot on a world axis.
		float angle = snap ? Mathf.RoundToInt(rot / 90) * 90 : rot;
		Vector3 delta = new Vector3(
			(axis == BlockAxis.X) ? angle : 0,
			(axis == BlockAxis.Y) ? angle : 0,
			(axis == BlockAxis.Z) ? angle : 0
			);

		transform.Rotate(delta, Space.World);
		// Refreshed so offsetToDirection maps offsets through the new frame.
		orientation = transform.rotation;
	}

	public Vector3 axisToVector(BlockAxis axis) {
		switch (axis) {
		case BlockAxis.X:
			return Vector3.right;
		case BlockAxis.Y:
			return Vector3.up;
		case BlockAxis.Z:
			return Vector3.forward;
		}
		// None falls back to up.
		return Vector3.up;
	}

	public Vector3 directionToVector(Directions dir, bool localCoordinates = false) {
		Vector3 dirVec = Vector3.zero;
		switch (dir) {
		case Directions.Forward: dirVec = Vector3.forward; break;
		case Directions.Backward: dirVec = -Vector3.forward; break;

		case Directions.Right: dirVec = Vector3.right; break;
		case Directions.Left: dirVec = -Vector3.right; break;

		case Directions.Up: dirVec = Vector3.up; break;
		case Directions.Down: dirVec = -Vector3.up; break;
		}
		// By default the local direction is turned into world space; true returns the unturned
		// unit vector, and Unknown gives zero.
		if (!localCoordinates) {
			dirVec = (orientation * dirVec);
		}
		return dirVec;
	}


	public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
	{
		Vector3 dir = point - pivot; // get point direction relative to pivot
		dir = Quaternion.Euler(angles) * dir; // rotate it
		point = dir + pivot; // calculate rotated point
		return point; // return it
	}

	public void removeAttachedBlocks() {
		// Children are collected first because reparenting while enumerating the transform would
		// change the list being walked.
		List<Transform> children = new List<Transform>(transform.childCount);
		foreach(Transform child in transform) {
			if (child.GetComponent<Block>()) {
				children.Add(child);
			}
		}
		foreach (Transform child in children) {
			child.parent = null;
		}
		// All blocks go back to Default selection once the layer is released.
		level.setBlockSelectionStates(BlockState.Default);
	}

	public void load(BlockData data) {
		x = data.x;
		y = data.y;
		z = data.z;

		// Cloned, so the block does not share the loaded array with the data object.
		connections = (bool[])data.connections.Clone();
		refreshState();
	}

	public BlockData serialize() {
		// The returned data shares this block's live connections array, so later connection
		// changes show in it.
		return new BlockData() {
			x = this.x,
			y = this.y,
			z = this.z,
			connections = this.connections ,
		};
	}

	public Vector3 screenPosition() {
		return Camera.main.WorldToScreenPoint( transform.position );
	}


	void drawConnections() {
		// The line renderer is configured but left disabled; only the gizmo lines are drawn.
		if (lineGrid) {
			lineGrid.enabled = true;
			lineGrid.material = materialValidConnection;
			lineGrid.SetColors(materialValidConnection.color, materialValidConnection.color);
			float width = 0.5f;
			lineGrid.SetWidth( width, width );
			lineGrid.SetVertexCount(neighbours.Length * 2);
			lineGrid.enabled = false;
		}
		
		for(int i = 0; i < neighbours.Length; i++) {
			Block neigh = neighbours[ i ];
			if (null != neigh) {
				// Green lines mark links that both sides agree on.
				if (isValidConnection(neigh)) {
					lineGrid.SetPosition( i, transform.position );
					lineGrid.SetPosition( i + 1, neigh.transform.position );
					Gizmos.color = Color.green;
					Gizmos.DrawLine(transform.position, neigh.transform.position);
				} else {
					Gizmos.color = Color.white;
				}
			}
		}

		if (Application.isEditor) {
			for (int i = 0; i < connections.Length; i++) {
				if(connections [i]) {
					Vector3 pipeDirection = directionToVector((Directions)i);
					Gizmos.color = Color.blue;
					// In the editor, a blue line of one block length points along each local pipe,
					// turned to world space.
					Gizmos.DrawLine(transform.position, transform.position + blockLength * pipeDirection);
				}
			}
		}
	}

	void OnDrawGizmos() {
		drawConnections();
		Gizmos.color = Color.cyan;
		// Shows the last drag handle and plane from checkRotationDrag.
		Gizmos.DrawLine(dragCenter, dragCenter + dragHandle);
		DrawPlane(dragCenter, dragPlane.normal, 10);
	}

	void DrawPlane(Vector3 position, Vector3 normal, float size = 1) {
		Vector3 v3;
		
		// A perpendicular vector comes from crossing with forward, or with up when the normal is
		// forward, since that cross would be zero.
		if (normal.normalized != Vector3.forward) {
			v3 = Vector3.Cross(normal, Vector3.forward).normalized * normal.magnitude * size;
		} else {
			v3 = Vector3.Cross(normal, Vector3.up).normalized * normal.magnitude * size;
		}
		
		Vector3 corner0 = position + v3;
		Vector3 corner2 = position - v3;
		// A quarter turn about the normal gives the second diagonal, and the corners make a square
		// drawn with both diagonals and a red normal ray.
		Quaternion q = Quaternion.AngleAxis(90, normal);
		v3 = q * v3;
		Vector3 corner1 = position + v3;
		Vector3 corner3 = position - v3;
		
		Debug.DrawLine(corner0, corner2, Color.green);
		Debug.DrawLine(corner1, corner3, Color.green);
		Debug.DrawLine(corner0, corner1, Color.green);
		Debug.DrawLine(corner1, corner2, Color.green);
		Debug.DrawLine(corner2, corner3, Color.green);
		Debug.DrawLine(corner3, corner0, Color.green);
		Debug.DrawRay(position, normal, Color.red);
	}

}
