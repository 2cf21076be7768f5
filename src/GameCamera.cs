/*
 * Orbits the camera around the target point at the zoom distance, using mouse drags, a timed
 * linear animation toward a given orbit, or a fixed look direction. Each Update rebuilds the
 * position and facing from the orbit angles, where x is pitch and y is yaw, and from the distance.
 * The zoom setters keep an optional slider in step with that distance.
 */
using UnityEngine;

public class GameCamera:MonoBehaviour{
	public bool isFixed;
	public Vector2 startOrbit;
	public Vector3 target;
	public float maxDistance = 40.0f;
	public float minDistance = 15.0f;
	public float speed;
	public float minYOrbitAngle = -50;
	public float maxYOrbitAngle = 50;
	[HideInInspector] public float initialZoom;
	public float distance;
	public UnityEngine.UI.Slider sliderZoom;

	//mutables
	private float zoom;
	private Vector3 orbit;
	private Vector3 _lastTouchPos;
	private Vector2 _dragPath = Vector2.zero;
	public Vector2 lastDragPath { get { return _dragPath; } }
	private bool _isZooming;
	private bool _isAnimating;
	private Vector3 animationTargetOrbit;
	private Vector3 animationPath;
	private float animationDuration;
	private float _animStart;
	public Vector3 viewOrbit { get { return orbit; } }

	void Awake(){
		initialZoom = distance;
		setZoom ( initialZoom );
		reset ();
	}
	void Start(){
	}
	public void reset(){
		orbit = startOrbit;
		isFixed = false;
	}
	public void setZoom(float val){
		// Clamps before storing; with the default 15 to 40 range, a value of 50 gives 40.
		distance = zoom = Mathf.Clamp( val, minDistance, maxDistance );
		_adjustZoomSlider();
	}
	public void setRelativeZoom(float val){
		changeZoom( val );
		_adjustZoomSlider();
	}

	public void changeZoom(float val){
		float diff = maxDistance - minDistance;
		// val is a fraction: 0 gives maxDistance and 1 gives minDistance, so with the defaults 0.5
		// gives 40 - 25 * 0.5 = 27.5.
		zoom = maxDistance - ( diff * val );
		distance = zoom;
		// Makes the next Update re-anchor the pointer, so pointer movement made while zooming is
		// not also applied as an orbit drag.
		_isZooming = true;
	}

	private void _adjustZoomSlider () {
		if (sliderZoom) {
			// Reverses the changeZoom mapping: a distance of 27.5 with the defaults gives a slider
			// value of 0.5.
			float normalizedZoom = 1.0f - ((distance - minDistance) / (maxDistance - minDistance));
			sliderZoom.value = normalizedZoom;
		}
	}

	public void lookFromDirection( Vector3 dir ){
		isFixed = true;
		transform.position = dir.normalized * distance;
		transform.LookAt( target );
		// Copies the resulting rotation back into the orbit so that the following Updates keep
		// this view.
		updateOrbitFromRotation();
	}
	public void animateToOrbit( Vector3 targetOrbit, float duration ){
		isFixed = true;
		// The argument's x and y are swapped, so callers pass yaw in x and pitch in y.
		animationTargetOrbit = new Vector3( targetOrbit.y, targetOrbit.x, targetOrbit.z );
		// Update adds this offset divided by the duration each second, moving linearly, then snaps
		// to the target once the duration has passed.
		animationPath = animationTargetOrbit - orbit;
		animationDuration = duration;
		_animStart = Time.time;
		_isAnimating = true;
	}
	public void cancelAnimation(){
		_isAnimating = false;
	}
	private void updateOrbitFromRotation(){
		orbit.x = transform.rotation.eulerAngles.x;
		orbit.y = transform.rotation.eulerAngles.y;
	}
	void Update(){
		if( _isAnimating ){
			if( Time.time - _animStart > animationDuration ){
				_isAnimating = false;
				orbit = animationTargetOrbit;
			}else{
				orbit += animationPath / animationDuration * Time.deltaTime;
			}
		}else if( !isFixed ){
			Vector2 dragDelta = Vector2.zero;
			// A new press, or a frame after a zoom, only re-anchors the pointer and resets the
			// drag path, so the jump is not counted as a drag.
			if( Input.GetMouseButtonDown(0) || _isZooming ){
				_lastTouchPos = Input.mousePosition;
				_dragPath = Vector2.zero;
			}else if ( Input.GetMouseButton(0) ) {
				dragDelta = Input.mousePosition - _lastTouchPos;
				_lastTouchPos = Input.mousePosition;
			}
			
			// Scales the drag to a 1024x768 reference, so 100 px on a 2048-wide screen counts as
			// 50 and rotates the same share of the screen at any resolution.
			float refWidth = 1024;
			float refHeight = 768;
			float relX = dragDelta.x / Screen.width * refWidth;
			float relY = dragDelta.y / Screen.height * refHeight;

			// Vertical drag drives pitch (orbit.x) and horizontal drag drives yaw (orbit.y).
			float orbitIncrementX = relY * speed * Time.deltaTime;
			float orbitIncrementY = relX * speed * Time.deltaTime;
			
			orbit.x -= orbitIncrementX;
			orbit.y += orbitIncrementY;
			// Only pitch is clamped; yaw can grow without bound.
			orbit.x = Mathf.Clamp( orbit.x, minYOrbitAngle, maxYOrbitAngle );

			// Accumulates the rotation since the last press, which lastDragPath exposes.
			_dragPath.x += orbitIncrementX;
			_dragPath.y += orbitIncrementY;
		}
		
		Quaternion rotation = Quaternion.Euler(orbit.x,orbit.y,0);
		
		Vector3 position = rotation * Vector3.forward;
		// Places the camera distance units behind the target along the view direction.
		transform.position = target - position * distance;
		transform.LookAt(target);

		// The zoom flag lasts for only one frame.
		_isZooming = false;
	}
}
