using UnityEngine;

public class SpaceCamOrbit : MonoBehaviour {
	/// <summary>
	/// Starts far out so the camera eases in from z near -1000 to -100 once Begin runs.
	/// </summary>
	private float targetDistance = 1000;
	private Transform camTransform;

	public float timeTillIdleRotate = 15;
	private float targetX;
	private float targetY;
	private float idleSpeed = -20;
	private float idleTime;

	private Vector3 targetPos = Vector3.zero;
	private Transform objectToTrack;
	private bool trackingAThing;
	private float trackSpeed = 1;
	private float targetTrackSpeed;

	private bool gameStarted = false;

	// Use this for initialization
	void Start () {
		// camTransform must be set here before Update, because Update moves it every frame.
		camTransform = GetComponentInChildren<Camera>().transform;
	}

	public void Begin(){
		gameStarted = true;
		// Begin makes the idle spin wait a full timeTillIdleRotate instead of starting at once.
		idleTime = timeTillIdleRotate;
		targetDistance = 100;
	}

	public void SetDistance(float newDist){
		targetDistance = newDist;
	}

	public void TrackPos(Transform trackingObject){
		objectToTrack = trackingObject;
		trackingAThing = true;
		targetTrackSpeed = 10;
	}
	public void SetPos(Vector3 newPos){
		trackingAThing = false;
		targetPos = newPos;
		targetTrackSpeed = 1;

	}
	
	// Update is called once per frame
	void Update () {
		// Eases the follow rate toward 10 while tracking a transform, or toward 1 for a fixed
		// point.
		trackSpeed = Mathf.Lerp(trackSpeed,targetTrackSpeed,Time.deltaTime);
		if (trackingAThing){
			// objectToTrack must stay non-null while trackingAThing is true.
			transform.position = Vector3.Lerp(transform.position,objectToTrack.position,Time.deltaTime * trackSpeed);
		}else{
			transform.position = Vector3.Lerp(transform.position,targetPos,Time.deltaTime * trackSpeed);
		}

		float newZ = Mathf.Lerp(camTransform.localPosition.z,-targetDistance,Time.deltaTime);
		camTransform.localPosition = new Vector3( camTransform.localPosition.x, camTransform.localPosition.y,newZ);

		if (!gameStarted){
			idleTime -= Time.deltaTime;
			// Lerp clamps t to [0,1], so the spin ramps from 0 to -20 degrees per second over the
			// first second after idleTime goes negative.
			float startIdle = Mathf.Lerp(0,idleSpeed,-idleTime);
			transform.Rotate(0, startIdle * Time.deltaTime, 0);
		}else{
			UpdateInput();
		}
	}

	private void UpdateInput () {
		targetY = -Input.GetAxis("Horizontal") * Time.deltaTime * 100 ;
		targetX = Input.GetAxis("Vertical") *Time.deltaTime * 100;
		
		transform.Rotate(targetX, targetY, 0);

		// Any axis input resets the idle countdown.
		if (Input.GetAxis("Horizontal") == 0 && Input.GetAxis("Vertical") == 0){
			idleTime -= Time.deltaTime;
		}else {
			idleTime = timeTillIdleRotate;
		}
		
		if (idleTime <= 0){
			float idle = Mathf.Lerp(0,idleSpeed,-idleTime);
			transform.Rotate(0, idle * Time.deltaTime, 0);
		}
	}
}
