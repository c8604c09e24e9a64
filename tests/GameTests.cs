/*
 * Each test drives the game through Play by seeding PlayerPrefs or a cohort, launching or
 * readying, issuing text commands (click, wait, hold, drag, pinch, type) and checking the returned
 * screen. Besides the screen text, tests check Play.Log, which collects console output such as the
 * stub SDK's "Ads:" lines and the "Haptic:" lines; they also check Play.Seen, every screen shown
 * since launch, and live objects reached through GameController.instance. Launch resets the game's
 * static fields but not PlayerPrefs, so saved values persist across launches within one test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>One test for each thing the game does, played from the start as the example plays it.</summary>
public class GameTests {
	/// <summary>
	/// xUnit builds a new GameTests for each test, so this clears saved data before every test and
	/// keys such as levelNumber or farmName never carry over from another test.
	/// </summary>
	public GameTests(){
		PlayerPrefs.UseFile(null);
		PlayerPrefs.DeleteAll();
	}

	[Fact]
	public void Launch_brings_back_the_saved_game_and_walks_the_line_in(){
		// These keys are written before Launch so the boot screen reads them as a saved game.
		PlayerPrefs.SetInt("levelNumber", 3);
		PlayerPrefs.SetInt("stars", 23);
		PlayerPrefs.SetInt("best", 57);
		PlayerPrefs.SetString("farmName", "Ann");
		string screen = Play.Launch();
		Assert.Contains("Level: Level 3", screen);
		// The doubled prefix is the element name followed by its own text "Best: 57", the "name:
		// value" form that Shown parses.
		Assert.Contains("Best: Best: 57", screen);
		Assert.Contains("Stars: 23", screen);
		Assert.Contains("FarmSign: Ann's Farm", screen);
		Play.Do("click Start");
		screen = Play.Do("wait 2");
		Assert.Contains("PregameDesc: Rescue 5 animals", screen);
		// Counts the balls standing between z -1.7 and 0.1, the start area, after the two-second
		// walk-in.
		Assert.Equal(5, Object.FindObjectsOfType<Ball>().Count(b => b.transform.position.z > -1.7f && b.transform.position.z < 0.1f));
	}

	[Fact]
	public void Holding_sends_the_line_across_the_road(){
		Play.Ready();
		// The camera's z is taken before crossing; it must move more than 5 forward once the line
		// reaches the next stop.
		float camera = GameController.instance.cam.position.z;
		string screen = Play.Cross();
		Assert.Equal("5", Play.Shown(screen, "Score"));
		Assert.Equal("25%", Play.Shown(screen, "ProgressFill"));
		Assert.True(GameController.instance.cam.position.z > camera + 5);
		// Counts one ScoreSound log line for each of the five animals that crossed.
		Assert.Equal(5, Play.Log.ToString().Split('\n').Count(l => l.StartsWith("Sound: ScoreSound")));
		Assert.Contains("Haptic: ImpactLight", Play.Log.ToString());
	}

	[Fact]
	public void Each_animal_through_the_star_earns_one(){
		Play.Ready();
		string screen = Play.Cross();
		// 15 is the fresh save's star count plus one for each of the five animals; the upgrade
		// test shows a fresh save spending 10 down to 0.
		Assert.Equal("15", Play.Shown(screen, "Stars"));
		Assert.Contains("StarPopup(Clone): *", Play.Seen.ToString());
	}

	[Fact]
	public void Passing_close_by_a_car_is_a_near_miss(){
		Play.Ready();
		// A still car 1 to the side of the path on lane 0 is passed closely by every animal: 5
		// crossings plus 5 near misses of 10 gives 55.
		Play.Park(1f);
		string screen = Play.Cross();
		Assert.Contains("Near miss!\n+10", Play.Seen.ToString());
		Assert.Equal("55", Play.Shown(screen, "Score"));
		// The animal ahead of one that a car hits passes close by a car after the game is over: no points.
		Play.Ready();
		Road road = GameController.instance.roads[0];
		// Spawned cars are cleared before parking so the parked cars are the ones this part
		// depends on.
		road.ClearSpawned();
		Play.Park(1f, 1);
		Play.Do("hold 0.2");
		// A ball with z not below road.length counts as 0, so the loop follows the front ball
		// still on this road until it reaches z 2.65.
		while(Object.FindObjectsOfType<Ball>().Max(b => b.transform.position.z < road.length ? b.transform.position.z : 0) < 2.65f)
			Play.Do("wait 0.01");
		// A car at x 0 on lane 0 stands in the path of the animals behind the leader, so one of
		// them is hit while the leader is still on its way to the lane-1 car.
		Play.Park(0);
		Play.Do("wait 2");
		Play.Do("click Retry");
		// The last Score line after Retry must read 0.
		Assert.Equal("0", Play.Shown(Play.Do("wait 0.1"), "Score"));
	}

	[Fact]
	public void A_car_hitting_an_animal_ends_the_game_and_keeps_the_best(){
		Play.Ready();
		Play.Cross();
		string screen = Play.Crash();
		Assert.Contains("GameOverTitle: Game over", screen);
		// One crossing scores 5, and with no saved best the best becomes 5.
		Assert.Contains("GameOverScore: 5", screen);
		Assert.Contains("GameOverBest: Best: 5", screen);
		Assert.Contains("ReviveTimer: 5", screen);
		Assert.Contains("[Revive]", screen);
		Assert.Contains("Sound: GameOverSound", Play.Log.ToString());
		Assert.Contains("Haptic: Failure", Play.Log.ToString());
		// Matched exactly as the text is printed, spelling included.
		Assert.Contains("score submission sucessfull", Play.Log.ToString());
		// The revive offer counts down from 5; after five seconds the Revive button is gone.
		Assert.DoesNotContain("[Revive]", Play.Do("wait 5"));
		// The best survives a relaunch because Launch keeps PlayerPrefs.
		Assert.Contains("Best: Best: 5", Play.Launch());
	}

	[Fact]
	public void Revive_stands_the_line_at_the_last_stop_once_a_game(){
		Play.Ready();
		Play.Cross();
		// The crash is staged by hand so the test keeps the car and can destroy it before
		// reviving.
		GameObject car = Play.Park(0);
		Play.Do("hold 0.2");
		Play.Do("wait 1");
		Object.Destroy(car);
		string screen = Play.Do("click Revive");
		Assert.DoesNotContain("GameOverTitle", screen);
		Assert.Equal("5", Play.Shown(screen, "Score"));
		Assert.Contains("Ads: rewarded video", Play.Log.ToString());
		screen = Play.Cross();
		// 5 from the first road plus 6 from the second, where the caged animal has joined the
		// line.
		Assert.Equal("11", Play.Shown(screen, "Score"));
		screen = Play.Crash();
		Assert.Contains("GameOverTitle: Game over", screen);
		// A second crash in the same game offers no revive.
		Assert.DoesNotContain("[Revive]", screen);
	}

	[Fact]
	public void Retry_shows_an_interstitial_and_reloads_the_level(){
		Play.Ready();
		Play.Crash();
		Play.Do("click Retry");
		string screen = Play.Do("wait 0.1");
		Assert.Contains("Ads: interstitial", Play.Log.ToString());
		Assert.DoesNotContain("GameOverTitle", screen);
		Assert.Contains("[Play]", screen);
		Assert.Contains("Level: Level 1", screen);
	}

	[Fact]
	public void A_caged_animal_joins_the_front_of_the_line_on_every_second_road(){
		Play.Ready();
		Assert.Null(GameController.instance.roads[0].cage);
		// The caged animal is taken before crossing, because roads drops crossed roads and
		// roads[0] afterwards is the road ahead.
		GameObject caged = GameController.instance.roads[1].savedAnimal;
		Play.Cross();
		string screen = Play.Cross();
		Assert.Equal("11", Play.Shown(screen, "Score"));
		// After two crossings the caged animal stands no more than 3 behind the road now ahead.
		Assert.True(caged.transform.position.z > GameController.instance.roads[0].transform.position.z - 3);
	}

	[Fact]
	public void Completing_a_level_saves_it_and_the_next_starts_with_the_animals_that_arrived(){
		Play.Ready();
		string screen = Play.CompleteLevel();
		Assert.Contains("CompletedText: You rescued 7 animals!", screen);
		Assert.Contains("[Upgrade]", screen);
		Assert.Equal(2, PlayerPrefs.GetInt("levelNumber"));
		// Adds up the saved counts kept under each unlockable's "_saved" key.
		Assert.Equal(5, AnimalUnlockManager.instance.GetUnlockables().Sum(u => PlayerPrefs.GetInt(u.id + "_saved")));
		Play.Do("click Next");
		Play.Do("wait 0.1");
		screen = Play.Do("click Play");
		Assert.Contains("PregameLevel: Level 2", screen);
		Assert.Contains("PregameDesc: Rescue 7 animals", screen);
	}

	[Fact]
	public void After_level_one_the_player_names_the_farm(){
		Play.Ready();
		Assert.Contains("NameTitle: Name your farm", Play.CompleteLevel());
		Assert.Contains("TempName: Bob's Farm", Play.Do("type Bob"));
		string screen = Play.Do("click Done");
		Assert.Contains("FarmSign: Bob's Farm", screen);
		Assert.Contains("FarmNameText: Bob's Farm", screen);
		Assert.DoesNotContain("NameTitle", screen);
		Assert.Contains("FarmSign: Bob's Farm", Play.Launch());
	}

	[Fact]
	public void An_empty_farm_name_is_Player(){
		PlayerPrefs.SetString("farmName", "Ann");
		Play.Ready();
		Play.CompleteLevel();
		// Typing nothing still makes the sign fall back to "Player", replacing the seeded "Ann".
		Play.Do("type ");
		Assert.Contains("FarmSign: Player's Farm", Play.Do("click Done"));
	}

	[Fact]
	public void The_farm_view_pans_and_zooms_within_bounds(){
		Play.Launch();
		Play.Do("click Farm");
		string screen = Play.Do("wait 2.5");
		Transform cam = GameController.instance.cam;
		Assert.Contains("[Upgrade]", screen);
		// After the 2.5-second move to the farm, the camera height is 13.5.
		Assert.Equal(13.5f, cam.position.y, 2);
		Assert.True(cam.position.z > GameController.instance.targets.Last() - 4);
		Play.Do("drag 5000 0");
		// A drag of 5000 stops at the x limit of -5.
		Assert.Equal(-5f, cam.position.x, 2);
		Play.Do("pinch -700");
		// Pinching out stops at height 15, and pinching in (next step) stops at 8.
		Assert.Equal(15f, cam.position.y, 2);
		Play.Do("pinch 3000");
		Assert.Equal(8f, cam.position.y, 2);
		Play.Do("click Start");
		screen = Play.Do("wait 1.5");
		Assert.Contains("HoldText: Hold to rescue!", screen);
		// Start brings the camera down to the play height of 6.
		Assert.Equal(6f, cam.position.y, 2);
	}

	[Fact]
	public void Upgrading_the_farm_spends_stars_and_builds_the_next_piece(){
		Play.Launch();
		Play.Do("click Farm");
		Assert.Contains("UpgradeCost: 10", Play.Do("wait 2.5"));
		string screen = Play.Do("click Upgrade");
		Assert.Contains("Stars: 0", screen);
		Assert.Contains("UpgradeCost: 15", screen);
		// With 0 stars left and the next cost 15, the button is disabled.
		Assert.Contains("[Upgrade] (disabled)", screen);
		Assert.Contains("Shed: Shed", screen);
		Assert.Contains("Shed: Shed", Play.Launch());
	}

	[Fact]
	public void Only_the_newest_piece_of_a_group_shows_and_the_last_upgrade_hides_the_button(){
		// At upgrade 4 the Barn shows and the older Shed of its group does not; 25 stars buy the
		// last piece, leaving 0.
		PlayerPrefs.SetInt("upgradeNumber", 4);
		PlayerPrefs.SetInt("stars", 25);
		string screen = Play.Launch();
		Assert.Contains("Barn: Barn", screen);
		Assert.DoesNotContain("Shed: Shed", screen);
		Play.Do("click Farm");
		Assert.Contains("[Upgrade]", Play.Do("wait 2.5"));
		screen = Play.Do("click Upgrade");
		Assert.Contains("Pond: Pond", screen);
		Assert.DoesNotContain("[Upgrade]", screen);
		Assert.Contains("Stars: 0", screen);
	}

	[Fact]
	public void Farm_options_are_picked_previewed_and_kept(){
		// The FarmOptions cohort makes an upgrade open a choice of pieces.
		string screen = Play.Launch("FarmOptions");
		Assert.DoesNotContain("Fence: Fence", screen);
		Play.Do("click Farm");
		Play.Do("wait 2.5");
		screen = Play.Do("click Upgrade");
		Assert.Contains("OptionsTitle: Pick your barn", screen);
		Assert.Equal(2, screen.Split('\n').Count(l => l == "[OptionButton(Clone)]"));
		Assert.Contains("[Select] (disabled)", screen);
		// The trailing 2 picks among the buttons that share the name OptionButton(Clone).
		screen = Play.Do("click OptionButton(Clone) 2");
		Assert.Contains("BlueBarn(Clone): BlueBarn", screen);
		Assert.DoesNotContain("RedBarn", screen);
		Assert.DoesNotContain("OptionsTitle", Play.Do("click Select"));
		screen = Play.Launch("FarmOptions");
		Assert.Contains("BlueBarn(Clone): BlueBarn", screen);
		Assert.DoesNotContain("RedBarn", screen);
	}

	[Fact]
	public void Double_stars_adds_the_animals_that_arrived_after_a_video(){
		Play.Ready("DoubleStars");
		string screen = Play.CompleteLevel();
		// Stars are read before the video so the test can check that exactly 7 are added.
		int stars = int.Parse(Play.Shown(screen, "Stars"));
		Assert.Contains("DoubleStarsNum: +7", screen);
		screen = Play.Do("click DoubleStars");
		Assert.Equal((stars + 7).ToString(), Play.Shown(screen, "Stars"));
		Assert.DoesNotContain("[DoubleStars]", screen);
	}

	[Fact]
	public void Near_miss_fever_sends_the_waiting_line_past_the_cars(){
		Assert.DoesNotContain("FeverFill", Play.Ready("NearMissFever"));
		// A still car 1 from the path gives near misses, which fill the fever bar to 100%.
		Play.Park(1f);
		string screen = Play.Cross();
		Assert.Contains("FeverFill: 100%", screen);
		Assert.Contains("[Fever]", screen);
		// With a car now in the path, fever must carry the line past it.
		Play.Park(0);
		Play.Do("click Fever");
		Assert.Equal("55", Play.Shown(Play.Do("wait 1.5"), "Score"));
		screen = Play.Do("wait 3.5");
		Assert.False(GameController.instance.isGameOver);
		// After fever no game is over, and two roads remain.
		Assert.Equal(2, GameController.instance.roads.Count);
	}

	[Fact]
	public void A_level_that_unlocks_an_animal_shows_it_and_the_menu_counts_the_saved(){
		// Starting at level 2 makes the completed level the one that unlocks Fox.
		PlayerPrefs.SetInt("levelNumber", 2);
		Play.Launch();
		Play.Do("click Start");
		Play.Do("wait 2");
		string screen = Play.CompleteLevel();
		Assert.Contains("NewAnimalName: Fox", screen);
		Assert.Contains(AnimalUnlockManager.instance.GetUnlockedUnlockables(), u => u.id == "Fox");
		Assert.Contains(AnimalUnlockManager.instance.GetUnlockedAnimalModels(), m => m.name == "Fox");
		Play.Do("click Ok");
		Vector3 cam = GameController.instance.cam.position;
		screen = Play.Do("click Animals");
		Assert.Contains("Fox: 0", screen);
		// Locked animals show the level that unlocks them.
		Assert.Contains("Turtle: Level 6", screen);
		Assert.Contains("TotalSaved: Total saved: 5", screen);
		Play.Do("drag 500 0");
		// Dragging on the Animals menu leaves the camera x unchanged.
		Assert.Equal(cam.x, GameController.instance.cam.position.x, 3);
		Assert.DoesNotContain("TotalSaved", Play.Do("click Close"));
	}

	[Fact]
	public void Sound_and_haptics_turned_off_stay_off(){
		Play.Launch();
		Play.Do("click Sound");
		// Both toggles are off before playing; afterwards the log has no Sound or Haptic lines,
		// and a relaunch still shows both off.
		Assert.Contains("HapticsOff: off", Play.Do("click Haptics"));
		Play.Do("click Play");
		Play.Cross();
		Play.Crash();
		Assert.DoesNotContain("Sound:", Play.Log.ToString());
		Assert.DoesNotContain("Haptic:", Play.Log.ToString());
		string screen = Play.Launch();
		Assert.Contains("SoundOff: off", screen);
		Assert.Contains("HapticsOff: off", screen);
	}

	[Fact]
	public void Texts_come_from_the_device_language_else_english(){
		string screen = Play.Launch(culture: "ru-RU");
		Assert.Contains("Level: Уровень 1", screen);
		Assert.Contains("Best: Рекорд: 0", screen);
		Assert.Contains("FarmSign: \n", screen);
		// A culture with no translation falls back to English.
		Assert.Contains("Level: Level 1", Play.Launch(culture: "de-DE"));
	}

	[Fact]
	public void Any_other_cohort_turns_on_only_the_fixed_flags(){
		// A cohort that names no test leaves only the three always-on flags set.
		Play.Launch("SomethingElse");
		Assert.True(ABTestManager.TestingTinyLoops && ABTestManager.TestingAnimalUnlocks && ABTestManager.TestingSounds);
		Assert.False(ABTestManager.TestingFarmOptions || ABTestManager.TestingNearMissFever || ABTestManager.TestingDoubleStars);
	}

	[Fact]
	public void The_leaderboard_signs_in_at_start(){
		Play.Launch();
		Assert.Contains("Game Center Authenticated", Play.Log.ToString());
	}

	[Fact]
	public void Higher_levels_have_more_roads_and_unlock_more_animals(){
		PlayerPrefs.SetInt("levelNumber", 9);
		Play.Launch();
		Assert.Equal(6, GameController.instance.roads.Count);
		// At level 9 there are six roads, and every second one, starting with the second, holds a
		// cage.
		Assert.Equal(new[]{ false, true, false, true, false, true }, GameController.instance.roads.Select(r => r.cage != null));
		Assert.Equal(8, AnimalUnlockManager.instance.GetUnlockedUnlockables().Count);
		Assert.Contains("Bird: Level 10", Play.Do("click Animals"));
	}
}
