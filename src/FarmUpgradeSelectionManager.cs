/*
 * A singleton popup that lets the player pick one choice for the current farm upgrade, used when
 * TestingFarmOptions is on. At Start it rebuilds the saved choice for every earlier upgrade.
 * FarmController.Upgrade calls Show before it increments upgradeNumber, so index upgradeNumber-1
 * is the upgrade being bought; after the increment that index falls below the Load limit on later
 * runs. Show builds the buttons and saves choice 0 as a default. Select previews a choice and
 * moves the camera to it. Done saves the choice and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class FarmUpgradeSelectionManager : MonoBehaviour {
	public static FarmUpgradeSelectionManager instance;

	public List<FarmUpgradeOptions> allUpgradeOptions;

	public GameObject checkImg;
	public Button selectButton;
	public GameObject popup;
	public Text titleText;
	public GameObject optionButtonPrefab;

	public FarmUpgradeOptions testOptions;

	FarmUpgradeOptions upgradeOptions;

	List<GameObject> optionButtons = new List<GameObject>();

	int currentSelection = 0;

	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {
		Hide();

		if(ABTestManager.TestingFarmOptions){
			Load();
		}
	}

	void Load(){
		for(int i=0; i<allUpgradeOptions.Count; i++){
			if(i < FarmController.instance.upgradeNumber-1){
				// -1 means nothing was saved, so choice 0 is loaded and saved.
				int optionNumber = PlayerPrefs.GetInt(allUpgradeOptions[i].name+"optionNumber", -1);

				if(optionNumber != -1){
					allUpgradeOptions[i].LoadOption(optionNumber);
					allUpgradeOptions[i].SetOption(optionNumber);
				}else{
					allUpgradeOptions[i].LoadOption(0);
					allUpgradeOptions[i].SetOption(0);
				}
			}
		}

	}

	public void Setup(FarmUpgradeOptions options){
		foreach(GameObject g in optionButtons)
			Destroy(g);

		optionButtons.Clear();

		upgradeOptions = options;

		int num = upgradeOptions.GetNumOptions();
		for(int i=0; i<num; i++){
			GameObject button = Instantiate(optionButtonPrefab);
			// Copying the loop variable gives each click handler its own index instead of the
			// final value of i.
			int idx = i;
			button.transform.parent = popup.transform;

			button.GetComponent<Button>().image.sprite = upgradeOptions.GetIcon(i);

			button.GetComponent<Button>().onClick.AddListener(
				()=>{ 
					Select(idx);
				}
			);

			// Buttons form a row centred on zero, 65 apart: three buttons sit at -65, 0 and 65,
			// and four at -97.5, -32.5, 32.5 and 97.5.
			float x = -65f*((num-1)/2f) + 65f*i;
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, -150f);
			button.transform.localScale = Vector3.one;

			optionButtons.Add(button);
		}

		upgradeOptions.LoadOptions();

		titleText.text = "Pick your "+upgradeOptions.description;
	}

	void Select(int idx){
		currentSelection = idx;
		upgradeOptions.PreviewOption(idx);

		// The camera target keeps the current height, sits 12 units behind the option in z, and is
		// shifted 12 / tan 78° ≈ 2.55 in x. The tween runs only when the camera is more than 3
		// units away.
		float offset = 12f / Mathf.Tan(78f*Mathf.Deg2Rad);
		Vector3 optionsPos = new Vector3(upgradeOptions.transform.position.x + offset, CameraPan.instance.transform.position.y, upgradeOptions.transform.position.z - 12f);

		float diff = (optionsPos - CameraPan.instance.transform.position).magnitude;

		if(diff > 3f){
			CameraPan.instance.transform.DOMove(optionsPos, 0.5f);
		}

		checkImg.SetActive(true);
		int num = upgradeOptions.GetNumOptions();
		float x = -65f*((num-1)/2f) + 65f*idx;
		checkImg.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, -150f);
		selectButton.interactable = true;

		// Moving the check to last sibling draws it over the button it marks.
		checkImg.transform.SetAsLastSibling();
	}

	FarmUpgradeOptions GetCurrentUpgradeOptions(){
		if(FarmController.instance.upgradeNumber-1 < allUpgradeOptions.Count)
			return allUpgradeOptions[FarmController.instance.upgradeNumber-1];
		else
			return null;
	}

	public bool HasMoreUpgrades(){
		return (GetCurrentUpgradeOptions() != null);
	}

	public bool Show(){
		checkImg.SetActive(false);
		selectButton.interactable = false;

		FarmUpgradeOptions currentOptions = GetCurrentUpgradeOptions();

		if(currentOptions != null){
			popup.SetActive(true);
			Setup(currentOptions);

			// Choice 0 is saved at once, so a choice is stored even if Done is never pressed.
			upgradeOptions.SetOption(0);

			return true;
		}

		return false;
	}

	public void Hide(){
		popup.SetActive(false);
	}

	public void Done(){
		// The select button becomes interactable only in Select, so currentSelection has been set
		// by the time Done runs.
		upgradeOptions.SetOption(currentSelection);

		popup.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
	}
}
