/*
 * Holds the choices for one farm upgrade: prefabs and their icons. LoadOptions creates every
 * prefab as a hidden child for previewing, and PreviewOption shows one of them at a time.
 * LoadOption creates a single choice as a plain child. SetOption saves the chosen index under this
 * object's name plus optionNumber. PreviewOption indexes loadedOptions, so LoadOptions must have
 * run first.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class FarmUpgradeOptions : MonoBehaviour {
	public string description;
	public List<GameObject> prefabs;
	public List<Sprite> icons;

	List<GameObject> loadedOptions = new List<GameObject>();
	int optionNumber = -1;

	// Use this for initialization
	void Start () {
	
	}

	public int GetNumOptions(){
		// Counting only pairs that have both a prefab and an icon keeps the selection buttons from
		// asking for a missing icon.
		return Mathf.Min(prefabs.Count, icons.Count);
	}

	public GameObject GetPrefab(int idx){
		return prefabs[idx];
	}

	public Sprite GetIcon(int idx){
		return icons[idx];
	}

	public void LoadOptions(){
		for(int i=0; i<prefabs.Count; i++){
			GameObject obj = Instantiate(GetPrefab(i));
			obj.transform.parent = transform;
			obj.transform.localPosition = Vector3.zero;

			obj.SetActive(false);

			loadedOptions.Add(obj);
		}
	}

	public void LoadOption(int idx){
		GameObject obj = Instantiate(GetPrefab(idx));
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;
	}

	public void PreviewOption(int idx){
		foreach(GameObject g in loadedOptions)
			g.SetActive(false);

		loadedOptions[idx].SetActive(true);


		loadedOptions[idx].transform.DOKill();

		Vector3 startScale = loadedOptions[idx].transform.localScale;

		// The kill at 378 runs the previous preview's OnKill before the scale is read, so
		// startScale is the rest scale. Restoring it on kill stops an interrupted punch from
		// leaving the object stretched.
		loadedOptions[idx].transform.DOPunchScale(Vector3.one*0.1f, 1f, 3, 0f).OnKill(()=>{
			loadedOptions[idx].transform.localScale = startScale;
		});
	}

	public void SetOption(int idx){
		PlayerPrefs.SetInt(name+"optionNumber", idx);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
