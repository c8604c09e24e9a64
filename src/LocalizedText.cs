using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets its Text to the value of key in the current language when it starts.
/// </summary>
public class LocalizedText : MonoBehaviour {
	public string key;

	void Start(){
		GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue(key);
	}
}
