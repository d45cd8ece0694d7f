/*
 * Moves a building between its parent's origin and its starting local position by a 0–1 blend,
 * existTime, which the fade methods set and Update advances and applies every frame.
 */
using UnityEngine;

public class BuildingScript : MonoBehaviour {
	private float existTime;
	private bool fadingIn;
	private bool fadingOut;
	private Vector3 TargetPosition;
	
	// Use this for initialization
	void Start () {
		TargetPosition = transform.localPosition;
		FadeIn();
	}
	
	public void FadeIn() {
		fadingIn = true;
		fadingOut = false;
		existTime = 0.0f;
	}
	
	public void BuildingFadeOut() {
		fadingIn = false;
		fadingOut = true;
		existTime = 1.0f;
	}
	
	public void ManualFade(float newTime) {
		existTime = newTime;
	}
	
	// Update is called once per frame
	void Update () {
		if(fadingIn) {
			existTime += Time.deltaTime;
			if(existTime >= 1.0f) {
				existTime = 1.0f;
				fadingIn = false;
			}
		}
		if(fadingOut) {
			// Doubling the step makes a fade out from 1 take half a second instead of one.
			existTime -= (Time.deltaTime * 2.0f);
			if(existTime <= 0.0f) {
				existTime = 0.0f;
				fadingOut = false;
			}
		}
		// Vector3.Lerp clamps the blend, so a ManualFade value outside 0–1 lands at an end; 0.5
		// gives the halfway point.
		transform.localPosition = Vector3.Lerp(Vector3.zero, TargetPosition, existTime);
	}
}
