/*
 * Turns on a set of static flags that other code can read to switch game variants. Start sets
 * seven flags to true for every player, then compares the cohort string from GetPlayerCohort
 * against three of the name constants and raises at most one more flag. The flags are static, so
 * every instance shares them, and each one reads false until Start has run. A cohort that matches
 * none of the three cases leaves those three flags false.
 */
using UnityEngine;

public class ABTestManager : MonoBehaviour {
	/// <summary>
	/// Of these names, only FarmOptions, NearMissFever and DoubleStars are compared against the
	/// cohort in Start.
	/// </summary>
	const string GameplaySpeedAndDifficultyIncrease = "GameplaySpeedAndDifficultyIncrease";
	const string Ad45_45_3 = "Ad45_45_3";
	const string Ad120_30_3 = "Ad120_30_3";
	const string Sounds = "Sounds";
	const string TinyLoops = "TinyLoops";
	const string NoFarmNaming = "NoFarmNaming";
	const string TryAgainButton = "TryAgainButton";
	const string CameraBehind = "CameraBehind";
	const string HarderBalancing = "HarderBalancing";
	const string NoBuses = "NoBuses";
	const string NoTrains = "NoTrains";
	const string StarLane = "StarLane";
	const string Ad60_30_3 = "Ad60_30_3";
	const string NewSegs = "NewSegs";
	const string NewCars = "NewCars";
	const string Stages = "Stages";
	const string AnimalUnlocks = "AnimalUnlocks";
	const string StagesResetOnComplete = "StagesResetOnComplete";
	const string FarmOptions = "FarmOptions";
	const string NearMissFever = "NearMissFever";
	const string DoubleStars = "DoubleStars";

	/// <summary>
	/// Static fields default to false, so a flag that Start never sets stays off.
	/// </summary>
	public static bool TestingGameplaySpeedAndDifficultyIncrease;
	public static bool TestingAd45_45_3;
	public static bool TestingAd120_30_3;
	public static bool TestingSounds;
	public static bool TestingTinyLoops;
	public static bool TestingNoFarmNaming;
	public static bool TestingTryAgainButton;
	public static bool TestingCameraBehind;
	public static bool TestingHarderBalancing;
	public static bool TestingNoBuses;
	public static bool TestingNoTrains;
	public static bool TestingStarLane;
	public static bool TestingAd60_30_3;
	public static bool TestingNewSegs;
	public static bool TestingNewCars;
	public static bool TestingStages;
	public static bool TestingAnimalUnlocks;
	public static bool TestingStagesResetOnComplete;
	public static bool TestingFarmOptions;
	public static bool TestingNearMissFever;
	public static bool TestingDoubleStars;
	// Use this for initialization
	void Start () {
		// These seven flags do not depend on the cohort, so every player gets them.
		TestingTinyLoops = true;
		TestingNoBuses = true;
		TestingSounds = true;
		TestingNoTrains = true;
		TestingAd60_30_3 = true;
		TestingNewSegs = true;
		TestingAnimalUnlocks = true;
		
		// A string switch needs an exact, case-sensitive match. A null or unknown cohort matches
		// no case, so it leaves all three flags false.
		switch (VoodooSauce.GetPlayerCohort()){
			case FarmOptions:
				TestingFarmOptions = true;
				break;
			case NearMissFever:
				TestingNearMissFever = true;
				break;
			case DoubleStars:
				TestingDoubleStars = true;
				break;
		}
	}
}
