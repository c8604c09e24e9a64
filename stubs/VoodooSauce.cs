// Stand-in for the ads, analytics and A/B-test SDK: it prints what the game asks of it. An
// interstitial calls back at once; a rewarded video is always there and counts as watched; the
// player's cohort is the COHORT environment variable (null when unset).
using System;

public static class VoodooSauce {
	public static void ShowGDPRBanner(){ Console.WriteLine("Ads: GDPR banner"); }
	public static void ShowCrossPromo(){ Console.WriteLine("Ads: cross promo shown"); }
	public static void HideCrossPromo(){ Console.WriteLine("Ads: cross promo hidden"); }
	public static void OnGameStarted(){ Console.WriteLine("Analytics: game started"); }
	public static void OnGameFinished(bool levelComplete, float score){ Console.WriteLine("Analytics: game finished, " + (levelComplete ? "won" : "lost") + ", score " + score); }
	public static bool IsRewardedVideoAvailable(){ return true; }

	public static void ShowInterstitial(Action onComplete, bool ignoreDelay){
		Console.WriteLine("Ads: interstitial");
		onComplete();
	}

	public static void ShowRewardedVideo(Action<bool> onComplete){
		Console.WriteLine("Ads: rewarded video");
		onComplete(true);
	}

	public static string GetPlayerCohort(){ return Environment.GetEnvironmentVariable("COHORT"); }
}
