/*
 * Drives a ball that reacts to trigger volumes by their tag and keeps a separate shadow object
 * under it. Entering an obstacle ends the game and plays the hit animation, unless fever is on.
 * Passing near-miss and scorer volumes reports to GameController only while the ball is alive.
 * Stars are counted on entry or on exit, depending on ABTestManager.TestingStarLane.
 */
using UnityEngine;
using DG.Tweening;

public class Ball : MonoBehaviour {
	public GameObject shadowPrefab;
	public GameObject dustPrefab;

	GameObject shadow;
	Rigidbody rb;
	bool alive = true;

	// Use this for initialization
	void Start () {
		rb = GetComponent<Rigidbody>();

		// The shadow is created without a parent, so it does not follow the ball's transform by
		// itself; LateUpdate moves it under the ball each frame at a fixed height of 0.02.
		shadow = Instantiate(shadowPrefab);

		GameObject dust = Instantiate(dustPrefab, transform.position, Quaternion.identity);
		dust.transform.SetParent(transform);
		dust.transform.localScale = Vector3.one;
		dust.transform.localPosition = new Vector3(0f, 0.12f, -0.25f);
	}

	void OnCollisionEnter(Collision collision){
		if(collision.transform.tag == "Obstacle"){
		}
	}

	void OnTriggerEnter(Collider other){
		if(other.tag == "Obstacle" && !GameController.instance.IsFeverOn()){
			GameController.instance.MakeGameOver();
			Die();
		}

		// Stars have two exclusive paths: with TestingStarLane off they count here on entry, and
		// with it on they count in OnTriggerExit, so one pass adds one star.
		if(other.tag == "Star" && !ABTestManager.TestingStarLane){
			GameController.instance.AddStars(1);

			other.transform.DOKill();

			other.transform.DOPunchScale(Vector3.one*15f, 0.124f, 2, 0.5f);
		}
	}

	public void Revive(){
		alive = true;
	}

	void OnTriggerExit(Collider other){
		if(other.tag == "ObstacleNearMiss"){
			if(alive){
				GameController.instance.NearMiss();
				print("near miss!");
			}
		}else if(other.tag == "Scorer"){
			if(alive){
				GameController.instance.ReportScore();
			}
		}else if(other.tag == "Star" && ABTestManager.TestingStarLane){
			GameController.instance.AddStars(1);
			StarController.ShiftStars();
		}
	}

	void Die(){
		// Stops a second obstacle hit from replaying the Hit trigger; alive becomes true again
		// only through Revive.
		if(!alive)
			return;

		alive = false;

		transform.DOKill();

		GetComponent<Animator>().SetTrigger("Hit");
	}

	// Update is called once per frame
	void Update () {
	}

	void LateUpdate(){
		shadow.transform.position = new Vector3(transform.position.x, 0.02f, transform.position.z);
	}
}
