/*
 * A singleton camera controller whose touch panning stays off until EnablePan has lifted the
 * camera by 7.5 units over one second. One finger drags the camera across x and z, and two fingers
 * pinch it along its forward axis. Both gestures are clamped to a box around the position recorded
 * when panning was enabled. DisablePan only stops input and leaves the camera where it is.
 */
using UnityEngine;
using DG.Tweening;

public class CameraPan : MonoBehaviour {
	public static CameraPan instance;
	Vector3 startMousePos;
	Vector3 startCamPos;
	bool panEnabled = false;

	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {
	}

	public void EnablePan(){
		if(panEnabled)
			return;

		// The clamp box in Update is measured from this pre-lift position, so the lift itself
		// changes only the height.
		startCamPos = transform.position;

		transform.DOMoveY(transform.position.y+7.5f, 1f).OnComplete(()=>{ panEnabled = true; });
	}

	public void DisablePan(){
		panEnabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(panEnabled == false || AnimalMenu.menuOpen)
			return;

		if(Input.touchCount == 1){
			Touch touch = Input.GetTouch(0);
			// Dividing by screen width makes drag speed independent of resolution, so a swipe of a
			// full screen width moves the camera 10 units; the move is subtracted so the scene
			// follows the finger.
			Vector2 pos = touch.deltaPosition / Screen.width;
			pos *= 10f;

			// The z window slides back as the camera rises: at y = 12, offset = 12 / tan 50° / 3 ≈
			// 12 / 1.19 / 3 ≈ 3.36.
			float offset = transform.position.y / Mathf.Tan(50f*Mathf.Deg2Rad) / 3f;

			float x = Mathf.Clamp(transform.position.x - pos.x, startCamPos.x-6f, startCamPos.x+9f);
			float z = Mathf.Clamp(transform.position.z - pos.y, startCamPos.z-offset, startCamPos.z+22f-offset);
			transform.position = new Vector3( x, transform.position.y, z );

		}else if(Input.touchCount == 2){
			Touch t0 = Input.GetTouch(0);
			Touch t1 = Input.GetTouch(1);

			// Finger positions from the previous frame are rebuilt by subtracting the deltas. diff
			// is positive when the fingers move closer, so the camera backs away along its forward
			// axis.
			Vector2 p0 = t0.position - t0.deltaPosition;
			Vector2 p1 = t1.position - t1.deltaPosition;

			float old = (p0-p1).magnitude;
			float current = (t0.position - t1.position).magnitude;

			float diff = old - current;

			transform.position -= transform.forward*Time.deltaTime*diff*0.75f;

			float off = transform.position.y / Mathf.Tan(50f*Mathf.Deg2Rad) / 3f;

			float x = Mathf.Clamp(transform.position.x, startCamPos.x-6f, startCamPos.x+9f);
			float z = Mathf.Clamp(transform.position.z, startCamPos.z-off, startCamPos.z+22f-off);

			// Height is clamped to 8–15 after the pinch move, and x and z are re-clamped using the
			// offset for the new height.
			transform.position = new Vector3( x, Mathf.Clamp(transform.position.y, 8f, 15f), z );
		}
	}
}
