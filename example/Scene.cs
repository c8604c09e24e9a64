// The engine's part: builds the scene "PlayScene" as the editor would have saved it, and the art that
// the game loads from Resources. Models, icons and sounds are blank placeholders; a farm piece is a
// 3D text with its name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public static class Scene {
	/// <summary>
	/// prefabs is an inactive root, so templates parented under it stay inactive. art is made on
	/// the first animal load and kept across scene loads.
	/// </summary>
	static Transform prefabs, art, canvas;
	static GameObject shadow, dust;

	/// <summary>
	/// SetParent with false keeps the local position, rotation and scale, so callers set
	/// localPosition relative to the parent. A null parent leaves a root object.
	/// </summary>
	static GameObject Obj(string name, Transform parent, params System.Type[] types){
		GameObject go = new GameObject(name, types);
		if(parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static Transform Panel(string name, Transform parent) => Obj(name, parent, typeof(RectTransform)).transform;
	/// <summary>
	/// The cast holds because Panel builds its object with a RectTransform, which is then its
	/// transform.
	/// </summary>
	static RectTransform Rect(string name, Transform parent) => (RectTransform)Panel(name, parent);
	static T Ui<T>(string name, Transform parent) where T : Component => Obj(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();

	/// <summary>
	/// With a key, LocalizedText replaces the text with the localized value when it starts. Without
	/// one, the text stays whatever the game writes.
	/// </summary>
	static Text Label(string name, Transform parent, string key = null){
		Text t = Ui<Text>(name, parent);
		if(key != null)
			t.gameObject.AddComponent<LocalizedText>().key = key;
		return t;
	}

	/// <summary>
	/// Host.Show prints Filled images as a percentage of fillAmount, so bars made here show as
	/// "FeverFill: 40%".
	/// </summary>
	static Image Fill(string name, Transform parent){
		Image i = Ui<Image>(name, parent);
		i.type = Image.Type.Filled;
		return i;
	}

	/// <summary>
	/// A null click adds no listener, as for the OptionButton template.
	/// </summary>
	static Button Btn(string name, Transform parent, UnityAction click){
		Button b = Ui<Button>(name, parent);
		b.image = b.gameObject.AddComponent<Image>();
		if(click != null)
			b.onClick.AddListener(click);
		return b;
	}

	static GameObject Sign(string name, Transform parent, Vector3 position){
		GameObject go = Obj(name, parent, typeof(TextMeshPro));
		go.GetComponent<TextMeshPro>().text = name;
		go.transform.localPosition = position;
		return go;
	}

	/// <summary>
	/// Host.Cars finds cars by the "Obstacle" tag on these colliders, so the tag and the box go on
	/// the same object.
	/// </summary>
	static GameObject Box(GameObject go, string tag, Vector3 center, Vector3 size){
		go.tag = tag;
		Collider c = go.AddComponent<Collider>();
		c.center = center;
		c.size = size;
		return go;
	}

	static FarmUpgrade Piece(string name, Transform parent, FarmUpgradeGroup group, Vector3 position){
		FarmUpgrade u = Sign(name, parent, position).AddComponent<FarmUpgrade>();
		u.upgradeGroup = group;
		return u;
	}

	/// <summary>
	/// Each choice adds one template sign and one blank icon, so prefabs[i] and icons[i] stay
	/// paired: "RedBarn" is 0 with icon 0, and "BlueBarn" is 1.
	/// </summary>
	static FarmUpgradeOptions Options(string name, string description, Transform farm, Vector3 position, params string[] choices){
		FarmUpgradeOptions o = Obj(name, farm, typeof(FarmUpgradeOptions)).GetComponent<FarmUpgradeOptions>();
		o.transform.localPosition = position;
		o.description = description;
		foreach(string c in choices){
			o.prefabs.Add(Sign(c, prefabs, Vector3.zero));
			o.icons.Add(new Sprite());
		}
		return o;
	}

	/// <summary>What Resources hands out: an animal prefab for "Animals/&lt;id&gt;", else a blank sprite.</summary>
	public static Object MakeResource(string path){
		// Host.Boot routes Resources misses here, so any other path, such as an icon, gets a fresh
		// blank sprite named after the path.
		if(!path.StartsWith("Animals/"))
			return new Sprite{ name = path };

		// The Art root is inactive, so the animal templates under it stay inactive too. It
		// survives scene loads, and because the field is static, later loads reuse it. It is
		// rebuilt only once it has been destroyed.
		if(art == null){
			art = Obj("Art", null).transform;
			art.gameObject.SetActive(false);
			Object.DontDestroyOnLoad(art.gameObject);
			shadow = Obj("Shadow", art);
			dust = Obj("Dust", art, typeof(DustParticles));
		}

		// Substring(8) drops "Animals/", so "Animals/Lion" is named "Lion". The Player box is 0.5
		// high and centred 0.25 up, so it rests on y = 0.
		GameObject animal = Box(Obj(path.Substring(8), art, typeof(Animator), typeof(Rigidbody), typeof(Ball)), "Player", new Vector3(0, 0.25f, 0), new Vector3(0.3f, 0.5f, 0.3f));
		animal.GetComponent<Animator>().parameters = System.Array.ConvertAll(new[]{ "Run", "Idle", "Hit", "Jump" }, n => new AnimatorControllerParameter{ name = n });
		Ball ball = animal.GetComponent<Ball>();
		// Every animal shares the one Shadow and Dust template.
		ball.shadowPrefab = shadow;
		ball.dustPrefab = dust;
		return animal;
	}

	/// <summary>
	/// Host.Boot registers this as the builder of "PlayScene", so it runs on each load of that
	/// scene and makes a fresh Prefabs root each time.
	/// </summary>
	public static void Build(){
		prefabs = Panel("Prefabs", null);
		prefabs.gameObject.SetActive(false);

		// The managers, in the order their Awakes need.
		Obj("LocalizationManager", null, typeof(LocalizationManager));
		SettingsController settings = Obj("Settings", null, typeof(SettingsController)).GetComponent<SettingsController>();
		Obj("AnimalUnlockManager", null, typeof(AnimalUnlockManager));
		Obj("GameCenter", null, typeof(GameCenter));
		GameController gc = Obj("GameController", null, typeof(GameController)).GetComponent<GameController>();
		Transform cam = Obj("Camera", null, typeof(CameraPan)).transform;
		Spawner spawner = Obj("Spawner", null, typeof(Spawner)).GetComponent<Spawner>();
		FarmController farm = Obj("Farm", null, typeof(FarmController)).GetComponent<FarmController>();
		FarmUpgradeSelectionManager picker = Obj("FarmUpgradeSelectionManager", null, typeof(FarmUpgradeSelectionManager)).GetComponent<FarmUpgradeSelectionManager>();
		AnimalMenu animalMenu = Obj("AnimalMenu", null, typeof(AnimalMenu)).GetComponent<AnimalMenu>();

		gc.cam = cam;
		gc.cameraOffset = new Vector3(0, 6, 3.6f);
		gc.cameraAngle = new Vector3(50, 0, 0);
		// These loads go through MakeResource and give the Lion and Pig templates under Art.
		gc.ballModels = new List<GameObject>{ Resources.Load<GameObject>("Animals/Lion"), Resources.Load<GameObject>("Animals/Pig") };
		gc.scoreSound = Obj("ScoreSound", null, typeof(AudioSource)).GetComponent<AudioSource>();
		gc.gameOverSound = Obj("GameOverSound", null, typeof(AudioSource)).GetComponent<AudioSource>();
		gc.feverChargeUp = Obj("FeverChargeUp", null);
		gc.feverChargeUp.SetActive(false);
		gc.feverBurst = Obj("FeverBurst", null, typeof(ParticleSystem));
		gc.feverBurst.SetActive(false);

		// The level: the road with its scorer and star, its cars and cages.
		GameObject car = Box(Obj("Car", prefabs), "Obstacle", new Vector3(0, 0.5f, 0), new Vector3(1.2f, 1, 0.7f));
		// The near-miss box is 2.6 by 1.2 against the car's 1.2 by 0.7, on the same centre. It
		// encloses the car on x and z, so anything reaching the car meets it first.
		Box(Obj("NearMiss", car.transform), "ObstacleNearMiss", new Vector3(0, 0.5f, 0), new Vector3(2.6f, 1, 1.2f));
		Road road = Obj("Road", prefabs, typeof(Road)).GetComponent<Road>();
		road.carPrefab = car;
		road.cagePrefab = Obj("Cage", prefabs);
		// With Road's defaults, 1.5 + 2*1.2 = 3.9, so the Scorer's centre sits at local z 4.2,
		// just past the last lane.
		float lanesEnd = road.laneStart + road.numLanes*road.laneWidth;
		Box(Obj("Scorer", road.transform), "Scorer", new Vector3(0, 0.5f, lanesEnd + 0.3f), new Vector3(4, 1, 0.2f));
		// The star model is small, so its object is scaled up (Ball punches its scale by 15).
		GameObject star = Box(Obj("Star", road.transform, typeof(StarController)), "Star", new Vector3(0, 0.02f, 0), new Vector3(0.02f, 0.02f, 0.02f));
		// By precedence this is 1.5 + (2*1.2)/2 = 2.7, the line between lane 0 (1.5 to 2.7) and
		// lane 1 (2.7 to 3.9).
		star.transform.localPosition = new Vector3(0, 0, road.laneStart + road.numLanes*road.laneWidth/2);
		// The 0.02 box times 30 gives a 0.6 cube in the world.
		star.transform.localScale = Vector3.one*30;
		// The Spawner clones this inactive template, and each clone reads its own lane fields.
		spawner.roadPrefab = road.gameObject;
		spawner.farm = farm.transform;

		// The farm: its sign, its pieces (Shed and Barn are one group) and, for FarmOptions, its options.
		Transform f = farm.transform;
		farm.farmNameText = Sign("FarmSign", f, new Vector3(0, 0, -1)).GetComponent<TextMeshPro>();
		FarmUpgradeGroup barns = Obj("Barns", f, typeof(FarmUpgradeGroup)).GetComponent<FarmUpgradeGroup>();
		// List order is Fence, Shed, Silo, Barn, Pond. Shed and Barn share position (2,0,3) and
		// the Barns group, so both stand on the same spot.
		farm.farmUpgrades = new List<FarmUpgrade>{
			Piece("Fence", f, null, new Vector3(-3, 0, 0)),
			Piece("Shed", barns.transform, barns, new Vector3(2, 0, 3)),
			Piece("Silo", f, null, new Vector3(5, 0, 4)),
			Piece("Barn", barns.transform, barns, new Vector3(2, 0, 3)),
			Piece("Pond", f, null, new Vector3(-4, 0, 6))
		};
		gc.farmStar = Obj("FarmStar", f);
		// Each options object sits where its piece stands: BarnOptions at Barn's (2,0,3), and
		// SiloOptions at Silo's (5,0,4).
		picker.allUpgradeOptions = new List<FarmUpgradeOptions>{
			Options("BarnOptions", "barn", f, new Vector3(2, 0, 3), "RedBarn", "BlueBarn"),
			Options("SiloOptions", "silo", f, new Vector3(5, 0, 4), "TallSilo", "WideSilo")
		};

		// The UI.
		canvas = Panel("Canvas", null);
		gc.canvas = canvas;
		// These popups are templates under Prefabs. The star one also carries a CanvasGroup, so
		// its alpha can be set as a whole.
		gc.textPopupPrefab = Ui<Text>("TextPopup", prefabs).gameObject;
		gc.starPopupPrefab = Obj("StarPopup", prefabs, typeof(RectTransform), typeof(Text), typeof(CanvasGroup));
		gc.starPopupPrefab.GetComponent<Text>().text = "*";

		Transform gameUI = Panel("GameUI", canvas);
		gc.gameUI = gameUI.gameObject;
		gc.scoreText = Label("Score", gameUI);
		gc.starText = Label("Stars", gameUI);
		gc.bestText = Label("Best", gameUI);
		Transform progress = Panel("Progress", gameUI);
		gc.progressParent = progress.gameObject;
		gc.currLvlText = Label("Level", progress);
		gc.progressFill = Fill("ProgressFill", progress);
		gc.progressOverlay = Rect("ProgressOverlay", progress);
		gc.nextLvlText = Label("NextLevel", progress);
		Transform stages = Panel("Stages", gameUI);
		gc.stageParent = stages.gameObject;
		gc.stageBkground = Rect("StageBackground", stages);
		gc.stageFill = Rect("StageFill", stages);
		Transform fever = Panel("FeverBar", gameUI);
		gc.feverParent = fever.gameObject;
		gc.nearMissFeverFill = Fill("FeverFill", fever);
		// The fever button lives inside the FeverBar panel, so deactivating feverParent hides it
		// too.
		gc.nearMissFeverButton = Btn("Fever", fever, gc.EnableNearMissFever).gameObject;

		Transform menu = Panel("Menu", canvas);
		gc.menuUI = menu.gameObject;
		// Menu and FarmUI each get a button named "Animals". Host's "click Animals N" takes the
		// Nth enabled, interactable one it finds.
		Btn("Play", menu, gc.PlayGame);
		Btn("Farm", menu, gc.GoToFarm);
		Btn("Animals", menu, animalMenu.Open);

		Transform hold = Panel("HoldPopup", canvas);
		gc.pregamePopup = hold.gameObject;
		gc.pregameLevelText = Label("PregameLevel", hold);
		gc.pregameDescText = Label("PregameDesc", hold);
		Label("HoldText", hold, "hold");

		Transform farmUI = Panel("FarmUI", canvas);
		gc.farmPregameUI = farmUI.gameObject;
		gc.farmNameParent = Panel("FarmName", farmUI).gameObject;
		gc.farmNameText = Label("FarmNameText", gc.farmNameParent.transform);
		// The cost label is a child of the Upgrade button, so it shows and hides with it.
		gc.upgradeButton = Btn("Upgrade", farmUI, gc.UpgradeFarm);
		gc.upgradeButtonText = Label("UpgradeCost", gc.upgradeButton.transform);
		Btn("Start", farmUI, gc.GoToStart);
		Btn("Animals", farmUI, animalMenu.Open);

		Transform over = Panel("GameOverPopup", canvas);
		gc.gameOverPopup = over.gameObject;
		Label("GameOverTitle", over, "game_over");
		gc.gameOverScore = Label("GameOverScore", over);
		gc.gameOverBest = Label("GameOverBest", over);
		gc.reviveButton = Btn("Revive", over, gc.Revive).gameObject;
		gc.reviveTimerText = Label("ReviveTimer", gc.reviveButton.transform);
		// The Retry label is both localized from "retry" on start and held by gc as
		// retryButtonText, so gc can overwrite it later.
		gc.retryButtonText = Label("RetryLabel", Btn("Retry", over, gc.Retry).transform, "retry");

		Transform completed = Panel("CompletedPopup", canvas);
		gc.completedPopup = completed.gameObject;
		Label("CompletedTitle", completed, "level_complete");
		gc.completedText = Label("CompletedText", completed);
		// Next runs the same gc.Retry as the Retry button.
		Btn("Next", completed, gc.Retry);
		gc.doubleStarButton = Btn("DoubleStars", completed, gc.DoubleStars).gameObject;
		gc.doubleStarNumText = Label("DoubleStarsNum", gc.doubleStarButton.transform);
		gc.doubleStarTimerText = Label("DoubleStarsTimer", gc.doubleStarButton.transform);
		Transform stagesComplete = Panel("StagesComplete", completed);
		gc.stageParentComplete = stagesComplete.gameObject;
		gc.stageBkgroundComplete = Rect("StageBackgroundComplete", stagesComplete);
		gc.stageFillComplete = Rect("StageFillComplete", stagesComplete);

		Transform naming = Panel("FarmTutPopup", canvas);
		gc.farmTutPopup = naming.gameObject;
		Label("NameTitle", naming, "name_farm");
		gc.nameInput = Ui<InputField>("NameInput", naming);
		// The listener drops the new text and calls gc.UpdateFarmName on every change of the
		// field's value.
		gc.nameInput.onValueChanged.AddListener(text => gc.UpdateFarmName());
		gc.tempNameText = Label("TempName", naming);
		Btn("Done", naming, gc.DoneWithFarmTut);

		Transform options = Panel("OptionsPopup", canvas);
		picker.popup = options.gameObject;
		picker.titleText = Label("OptionsTitle", options);
		picker.checkImg = Ui<Image>("Check", options).gameObject;
		picker.selectButton = Btn("Select", options, picker.Done);
		// The option button template has no listener.
		picker.optionButtonPrefab = Btn("OptionButton", prefabs, null).gameObject;

		Transform animals = Panel("AnimalMenuPanel", canvas);
		animalMenu.menu = animals.gameObject;
		animalMenu.list = Panel("AnimalList", animals);
		animalMenu.totalText = Label("TotalSaved", animals);
		Btn("Close", animals, animalMenu.Close);
		// A row is a Text with an Icon Image child. The row itself has no Image, so
		// AnimalMenu.Refresh's GetComponentInChildren<Image>(true) finds the Icon.
		animalMenu.rowPrefab = Label("AnimalRow", prefabs).gameObject;
		Ui<Image>("Icon", animalMenu.rowPrefab.transform);

		Transform newAnimal = Panel("NewAnimalPopup", canvas);
		animalMenu.newAnimalPopup = newAnimal.gameObject;
		Label("NewAnimalTitle", newAnimal, "new_animal");
		animalMenu.newAnimalName = Label("NewAnimalName", newAnimal);
		animalMenu.newAnimalIcon = Ui<Image>("NewAnimalIcon", newAnimal);
		// Ok only deactivates the popup object and calls no manager.
		Btn("Ok", newAnimal, () => newAnimal.gameObject.SetActive(false));

		// Each off label is a child of its toggle button. SettingsController shows that label's
		// object while the setting is off.
		settings.soundOffIcon = Label("SoundOff", Btn("Sound", canvas, settings.ToggleSound).transform, "off").gameObject;
		settings.hapticOffIcon = Label("HapticsOff", Btn("Haptics", canvas, settings.ToggleHaptic).transform, "off").gameObject;
	}
}
