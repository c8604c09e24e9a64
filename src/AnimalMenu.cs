using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The animal screen: a row for each animal with its icon and its saved count, or the level that
/// unlocks it, and the total saved. While it is open the farm doesn't pan.
/// </summary>
public class AnimalMenu : MonoBehaviour {
	public static AnimalMenu instance;
	public static bool menuOpen;

	public GameObject menu;
	public Transform list;
	public GameObject rowPrefab;
	public Text totalText;

	public GameObject newAnimalPopup;
	public Text newAnimalName;
	public Image newAnimalIcon;

	List<GameObject> rows = new List<GameObject>();

	void Awake(){
		instance = this;
	}

	void Start(){
		menu.SetActive(false);
		newAnimalPopup.SetActive(false);
		menuOpen = false;
	}

	public void Open(){
		Refresh();
		menu.SetActive(true);
		menuOpen = true;
	}

	public void Close(){
		menu.SetActive(false);
		menuOpen = false;
	}

	public void Refresh(){
		foreach(GameObject g in rows)
			Destroy(g);
		rows.Clear();

		foreach(AnimalUnlockManager.Unlockable u in AnimalUnlockManager.instance.GetUnlockables()){
			GameObject row = Instantiate(rowPrefab);
			row.transform.SetParent(list, false);
			row.name = u.name;
			row.GetComponentInChildren<Image>(true).sprite = u.GetSprite();

			if(u.isUnlocked)
				row.GetComponent<Text>().text = u.GetNumSaved().ToString();
			else
				row.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValueReplace("level", "#", u.targetValue.ToString());

			rows.Add(row);
		}

		totalText.text = LocalizationManager.instance.GetLocalizedValueReplace("total_saved", "#", AnimalUnlockManager.instance.totalAnimalsSaved.ToString());
	}

	/// <summary>
	/// Shows the animal that the level just reached unlocks, once; true when it did.
	/// </summary>
	public bool ConditionalShowNewAnimalPopup(){
		AnimalUnlockManager.Unlockable u = AnimalUnlockManager.instance.CheckNewUnlock();

		if(u == null || !u.isUnlocked || u.hasSeenPopup)
			return false;

		u.hasSeenPopup = true;
		newAnimalName.text = u.name;
		newAnimalIcon.sprite = u.GetSprite();
		newAnimalPopup.SetActive(true);
		return true;
	}
}
