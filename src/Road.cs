using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One road of the level, from its start (where the line waits) along +z: lanes of cars that cross
/// the animals' path at x = 0, then room for the whole line to wait. Every second road since Reset
/// holds a caged animal facing the line, just in front of it, and the line grows by one.
/// </summary>
public class Road : MonoBehaviour {
	public static int numBalls;
	static int numRoads;

	public GameObject carPrefab;
	public GameObject cagePrefab;
	public int numLanes = 2;
	public float laneStart = 1.5f;
	public float laneWidth = 1.2f;
	public float edge = 9f;
	public float minInterval = 3f, maxInterval = 6f;
	public float minSpeed = 2f, maxSpeed = 3.2f;

	public float length;
	public GameObject cage, savedAnimal;

	float[] laneTimers, laneSpeeds;
	List<GameObject> spawned = new List<GameObject>();
	List<float> speeds = new List<float>();

	public static void Reset(){
		numRoads = 0;
	}

	void Awake(){
		numRoads++;
		float gap = GameController.instance.GetAnimalGap();

		if(numRoads%2 == 0){
			List<GameObject> models = AnimalUnlockManager.instance.GetUnlockedAnimalModels();
			Vector3 pos = transform.position + Vector3.forward*gap;
			cage = Instantiate(cagePrefab, pos, Quaternion.identity);
			savedAnimal = Instantiate(models[Random.Range(0, models.Count)], pos + Vector3.up*0.055f, Quaternion.identity);
			savedAnimal.transform.eulerAngles = new Vector3(0, 180, 0);
			numBalls++;
		}

		length = laneStart + numLanes*laneWidth + numBalls*gap + 1f;

		laneTimers = new float[numLanes];
		laneSpeeds = new float[numLanes];
		for(int i=0; i<numLanes; i++){
			laneTimers[i] = Random.Range(0f, maxInterval);
			laneSpeeds[i] = Random.Range(minSpeed, maxSpeed) * (i%2 == 0 ? 1 : -1);
		}
	}

	void Update(){
		for(int i=0; i<numLanes; i++){
			laneTimers[i] -= Time.deltaTime;
			if(laneTimers[i] <= 0){
				laneTimers[i] = Random.Range(minInterval, maxInterval);
				float dir = Mathf.Sign(laneSpeeds[i]);
				GameObject car = Instantiate(carPrefab, transform.position + new Vector3(-dir*edge, 0, laneStart + (i+0.5f)*laneWidth), Quaternion.identity);
				car.transform.eulerAngles = new Vector3(0, 90*dir, 0);
				car.transform.SetParent(transform);
				spawned.Add(car);
				speeds.Add(laneSpeeds[i]);
			}
		}

		for(int i=spawned.Count-1; i>=0; i--){
			spawned[i].transform.position += Vector3.right*speeds[i]*Time.deltaTime;
			if(Mathf.Abs(spawned[i].transform.position.x) > edge){
				Destroy(spawned[i]);
				spawned.RemoveAt(i);
				speeds.RemoveAt(i);
			}
		}
	}

	public void ClearSpawned(){
		foreach(GameObject car in spawned)
			Destroy(car);
		spawned.Clear();
		speeds.Clear();
	}
}
