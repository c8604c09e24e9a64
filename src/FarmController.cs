/*
 * Tracks how many farm upgrades are unlocked and the farm's name, both kept in PlayerPrefs, and
 * shows the matching upgrade objects. Refresh turns on the first upgradeNumber entries of
 * farmUpgrades, but a grouped entry is shown only when it is its group's current member. When
 * TestingFarmOptions is on, all these objects stay hidden and Upgrade opens the selection popup
 * instead. Upgrade saves the new count before refreshing, and it can move the camera to the newest
 * piece.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

public class FarmController : MonoBehaviour {
	public static FarmController instance;

	public List<FarmUpgrade> farmUpgrades;

	public int upgradeNumber = 1;
	public TextMeshPro farmNameText;
	public string farmName;

	void Awake(){
		instance = this;

		// The default of 1 makes the first upgrade entry visible on a fresh save.
		upgradeNumber = PlayerPrefs.GetInt("upgradeNumber", 1);

		farmName = PlayerPrefs.GetString("farmName", "Player");

		string lang = LocalizationManager.instance.GetCurrentLanguage();

		// For the four listed language codes the label is emptied rather than filled from the
		// players_farm template; SetFarmName repeats this rule.
		if(lang != "ch-s" && lang != "ch-t" && lang != "jap" && lang != "ru")
			farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);
		else
			farmNameText.text = string.Empty;
	}

	// Use this for initialization
	void Start () {
		if(ABTestManager.TestingFarmOptions){
			for(int i=0; i<farmUpgrades.Count; i++)
				farmUpgrades[i].gameObject.SetActive(false);
		}else{
			Refresh();
		}
	}

	public int GetMaxUpgradeNumber(){
		return farmUpgrades.Count;
	}

	public void Upgrade(){
		if(ABTestManager.TestingFarmOptions){
			FarmUpgradeSelectionManager.instance.Show();
			upgradeNumber++;
			PlayerPrefs.SetInt("upgradeNumber", upgradeNumber);
		}else{
			upgradeNumber++;
			PlayerPrefs.SetInt("upgradeNumber", upgradeNumber);
			Refresh(true);
		}
	}

	public void SetFarmName(string n){
		farmName = n;
		PlayerPrefs.SetString("farmName", farmName);

		string lang = LocalizationManager.instance.GetCurrentLanguage();

		if(lang != "ch-s" && lang != "ch-t" && lang != "jap" && lang != "ru")
			farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);
		else
			farmNameText.text = string.Empty;
	}

	public int GetUpgradeCost(){
		// Cost grows by 5 per unlocked upgrade: upgradeNumber 1 costs 10, and 3 costs 20.
		return upgradeNumber*5+5;
	}

	void Refresh(bool shouldRepositionCamera = false){
		Transform lastUpgrade = null;

		for(int i=0; i<farmUpgrades.Count; i++){
			if(i < upgradeNumber){
				if(farmUpgrades[i].upgradeGroup != null){
					// Picks the last member in the group's list order whose farmUpgrades index is
					// unlocked. For a group at indices 2, 5 and 7 with upgradeNumber 6, the result
					// is 5: entry 2 is hidden, entry 5 is shown, and entry 7 falls to the locked
					// branch.
					int lastUpgradeIdx = 0;

					for(int j=0; j<farmUpgrades[i].upgradeGroup.upgrades.Count; j++){
						int idx = farmUpgrades.IndexOf(farmUpgrades[i].upgradeGroup.upgrades[j]);

						if(idx < upgradeNumber){
							lastUpgradeIdx = idx;
						}
					}

					if(i == lastUpgradeIdx)
						farmUpgrades[i].gameObject.SetActive(true);
					else
						farmUpgrades[i].gameObject.SetActive(false);
				}else{
					farmUpgrades[i].gameObject.SetActive(true);
				}


				// The newest unlocked entry is the camera target; it also gets a scale punch
				// unless it is the very first entry.
				if(i == upgradeNumber-1 && shouldRepositionCamera){
					lastUpgrade = farmUpgrades[i].transform;

					if(i != 0)
						lastUpgrade.DOPunchScale(Vector3.one*0.12f, 1.5f, 4, 0f);
				}
			}else{
				farmUpgrades[i].gameObject.SetActive(false);
			}


			// This sits inside the loop, so once the target is set, the tween is issued again on
			// each later iteration with the same target. With a z gap of 12, offset = 12 / tan 78°
			// ≈ 2.55, and only the camera's x moves.
			if(lastUpgrade != null && shouldRepositionCamera){
				float offset = (lastUpgrade.position.z - CameraPan.instance.transform.position.z) / Mathf.Tan(78f*Mathf.Deg2Rad);
				print(offset);
				print(lastUpgrade.position.z - CameraPan.instance.transform.position.z);

				CameraPan.instance.transform.DOMoveX(lastUpgrade.position.x+offset, 0.8f);
			}
		}
	}

	// Update is called once per frame
	void Update () {
	}
}
