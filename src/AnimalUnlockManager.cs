/*
 * Keeps a singleton list of animals that unlock once the stored level number reaches each animal's
 * target, and a count of how many of each animal was saved. Awake keeps the first instance across
 * scene loads, reads "levelNumber" from PlayerPrefs, builds the Unlockable entries and loads the
 * models of those already unlocked. Each Unlockable constructor reads the static level and adds to
 * instance.totalAnimalsSaved, so instance and levelNumber must be set first, as Setup does.
 * Callers pass the level to ReportNewLevel, then call CheckNewUnlock, which reports one changed
 * animal per call.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalUnlockManager : MonoBehaviour {
	
	public static AnimalUnlockManager instance;
	
	private List<Unlockable> unlockableAnimals = new List<Unlockable>();
	private List<Unlockable> unlockedAnimals = new List<Unlockable>();
	
	private List<GameObject> unlockedAnimalModels = new List<GameObject>();
	
	/// <summary>
	/// Holds the stored "_saved" counts of all animals plus every later AddNumSaved amount.
	/// </summary>
	public int totalAnimalsSaved;
	
	/// <summary>
	/// This value is static and every Unlockable reads it through RefreshCurrentValue.
	/// </summary>
	private static int levelNumber;
	public enum UnlockType{
		Level
	}
	public class Unlockable{
		public string id;
		public string name;
		public bool isUnlocked;
		public bool hasSeenPopup;
		
		public int targetValue;
		public int currentValue;
		
		public UnlockType unlockType;

		public int numSaved = 0;

		public Unlockable(string id, string name, int targetValue, UnlockType unlockType){
			this.id = id;
			this.name = name;
			this.targetValue = targetValue;
			this.unlockType = unlockType;

			RefreshCurrentValue();
			RefreshUnlock();
			// Sums the stored counts at construction; AddNumSaved adds to this total.
			AnimalUnlockManager.instance.totalAnimalsSaved += RefreshNumSaved();
		}

		public int RefreshNumSaved(){
			// The key is the id plus "_saved", for example "Lion_saved", and reads 0 if nothing is
			// stored.
			numSaved = PlayerPrefs.GetInt(id + "_saved", 0);
			return numSaved;
		}

		public int GetNumSaved(){
			return numSaved;
		}

		public void AddNumSaved(int amt){
			// update the total number of animals saved on the unlockable object
			numSaved += amt;
			// The per-animal count and the manager total grow by the same amount, so the total
			// stays equal to their sum.
			AnimalUnlockManager.instance.totalAnimalsSaved += amt;

			// save
			PlayerPrefs.SetInt(id + "_saved", numSaved);
		}

		public int RefreshCurrentValue(){
			switch (unlockType){
				case UnlockType.Level:
					currentValue = levelNumber;
					break;
				default:
					currentValue = 0;
					break;
			}
			return currentValue;
		}

		public bool CheckNewUnlock(){
			bool wasUnlocked = this.isUnlocked;
			RefreshCurrentValue();
			RefreshUnlock();
			// The ! is applied before ==, so the result is true whenever the state changed. Locked
			// to unlocked gives true == true, which is true. Unlocked to unlocked gives false ==
			// true, which is false. Unlocked to locked also gives true.
			return !wasUnlocked == this.isUnlocked;
		}

		public void RefreshUnlock(){
			// With a target of 3, as for Fox, level 3 unlocks it and level 2 locks it again.
			if (currentValue >= targetValue){
				isUnlocked = true;
			} else {
				isUnlocked = false;
			}
		}

		public Sprite GetSprite(){
			// If no sprite exists at AnimalIcons/<id> under a Resources folder, this returns null.
			return Resources.Load<Sprite>("AnimalIcons/" + id);
		}
	}

	void Awake(){
		// The first instance becomes the singleton. Setup runs only here, so the animal list is
		// built once.
		if (instance == null){
			instance = this;
			GameObject.DontDestroyOnLoad(this.gameObject);
			Setup();
		} else {
			// Any later copy is destroyed, so the original lists and totals stay the only ones.
			GameObject.Destroy(this.gameObject);
			Debug.Log("ERROR: A duplicate Challenge Manager was created while one was already active!");
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	private void Setup(){
		// The default of 1 means a new player starts with the six animals whose target is 1.
		levelNumber = PlayerPrefs.GetInt("levelNumber", 1);

		// Setup adds the animals in order of rising target. LoadUnlockedAnimals and CheckNewUnlock
		// keep this order.
		unlockableAnimals.Add(new Unlockable("Lion","Lion",1,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Panda","Panda",1,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Lizard","Lizard",1,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Pig","Pig",1,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Horse","Horse",1,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Cow","Cow",1,UnlockType.Level));
		
		unlockableAnimals.Add(new Unlockable("Fox","Fox",3,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Turtle","Turtle",6,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Bird","Bird",10,UnlockType.Level));
		
		unlockableAnimals.Add(new Unlockable("Zebra","Zebra",15,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Chick","Chick",20,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Deer","Deer",25,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Dog","Dog",30,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Owl","Owl",35,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Bunny","Bunny",40,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Cat","Cat",50,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Duck","Duck",60,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Wolf","Wolf",75,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Gorilla","Gorilla",100,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Hippo","Hippo",125,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Giraffe","Giraffe",150,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Mouse","Mouse",200,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Leopard","Leopard",250,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Penguin","Penguin",300,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Racoon","Racoon",400,UnlockType.Level));
		unlockableAnimals.Add(new Unlockable("Elephant","Elephant",500,UnlockType.Level));

		LoadUnlockedAnimals();
	}

	public List<GameObject> GetUnlockedAnimalModels(){
		return unlockedAnimalModels;
	}

	public List<Unlockable> GetUnlockedUnlockables(){
		return unlockedAnimals;
	}

	/// <summary>
	/// Both lists are filled here, in the same order; CheckNewUnlock adds each animal it unlocks.
	/// </summary>
	private void LoadUnlockedAnimals(){
		foreach (Unlockable un in unlockableAnimals){
			if (un.isUnlocked){
				AddUnlockedAnimal(un);
			}
		}
	}

	/// <summary>
	/// Even a missing prefab comes back as null and is still added, so the same index refers to one
	/// animal in both lists.
	/// </summary>
	private void AddUnlockedAnimal(Unlockable un){
		GameObject prefab = Resources.Load<GameObject>("Animals/" + un.id);
		unlockedAnimalModels.Add(prefab);
		unlockedAnimals.Add(un);
	}

	/// <summary>
	/// The loop stops at the first animal whose state changed, so later animals are not refreshed
	/// in this call. Call it again until it returns null to catch several unlocks. An animal that
	/// became locked is returned but not removed from the lists.
	/// </summary>
	public Unlockable CheckNewUnlock(){
		foreach (Unlockable un in unlockableAnimals){
			if (un.CheckNewUnlock()){
				if (un.isUnlocked){
					AddUnlockedAnimal(un);
				}
				return un;
			}
		}
		return null;
	}
	
	public List<Unlockable> GetUnlockables(){
		return unlockableAnimals;
	}

	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Only sets the static level. Nothing is saved to PlayerPrefs and no unlock is rechecked until
	/// CheckNewUnlock runs.
	/// </summary>
	public void ReportNewLevel(int lvl){
		levelNumber = lvl;
	}
}
