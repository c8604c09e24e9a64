using UnityEngine;
using System.Collections.Generic;

public class FarmUpgradeGroup : MonoBehaviour {
	public List<FarmUpgrade> upgrades = new List<FarmUpgrade>();

	void Awake(){
		FarmUpgrade[] allU = GetComponentsInChildren<FarmUpgrade>();

		for(int i=0; i<allU.Length; i++){
			upgrades.Add(allU[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
