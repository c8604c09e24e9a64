using UnityEngine;

/// <summary>
/// Sound and haptics, both on until the player turns them off; kept in PlayerPrefs. Each off icon
/// shows while its setting is off.
/// </summary>
public class SettingsController : MonoBehaviour {
	public static bool soundOn = true;
	public static bool hapticEnabled = true;

	public GameObject soundOffIcon, hapticOffIcon;

	void Awake(){
		soundOn = PlayerPrefs.GetInt("soundOn", 1) == 1;
		hapticEnabled = PlayerPrefs.GetInt("hapticEnabled", 1) == 1;
		Refresh();
	}

	public void ToggleSound(){
		soundOn = !soundOn;
		PlayerPrefs.SetInt("soundOn", soundOn ? 1 : 0);
		Refresh();
	}

	public void ToggleHaptic(){
		hapticEnabled = !hapticEnabled;
		PlayerPrefs.SetInt("hapticEnabled", hapticEnabled ? 1 : 0);
		Refresh();
	}

	void Refresh(){
		soundOffIcon.SetActive(!soundOn);
		hapticOffIcon.SetActive(!hapticEnabled);
	}
}
