using UnityEngine;

/// <summary>
/// Lays out the level when it wakes, after GameController: the start, then the roads one after
/// another along +z, then the farm. GameController gets the start and each road's end as its
/// targets, the roads, and the farm as its lastSeg.
/// </summary>
public class Spawner : MonoBehaviour {
	public static int targetNumSegs;

	public GameObject roadPrefab;
	public Transform farm;

	void Awake(){
		GameController gc = GameController.instance;
		targetNumSegs = GameController.GetNumSegs(gc.levelNumber);

		float z = transform.position.z;
		gc.targets.Add(z);

		for(int i=0; i<targetNumSegs; i++){
			Road road = Instantiate(roadPrefab, new Vector3(0, 0, z), Quaternion.identity).GetComponent<Road>();
			z += road.length;
			gc.targets.Add(z);
			gc.roads.Add(road);
		}

		farm.position = new Vector3(0, 0, z + 8.5f);
		gc.lastSeg = farm;
	}
}
