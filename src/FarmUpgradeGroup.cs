/*
 * Collects the FarmUpgrade components under this object into upgrades during Awake, so
 * FarmController can show just one member of the group.
 */
using UnityEngine;
using System.Collections.Generic;

public class FarmUpgradeGroup : MonoBehaviour {
	public List<FarmUpgrade> upgrades = new List<FarmUpgrade>();

	void Awake(){
		FarmUpgrade[] childUpgrades = GetComponentsInChildren<FarmUpgrade>();

		for(int i=0; i<childUpgrades.Length; i++){
			upgrades.Add(childUpgrades[i]);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
