using UnityEngine;

public class FarmUpgrade : MonoBehaviour {
	public FarmUpgradeGroup upgradeGroup;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
