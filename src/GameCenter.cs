using UnityEngine;


#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif

public class GameCenter : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Social.localUser.Authenticate(ProcessAuthentication);
	}


	void ProcessAuthentication (bool success) {
		if (success) {
			Debug.Log ("Game Center Authenticated");
			
			
		}
		else
			Debug.Log ("Game Center Failed to authenticate");
	}
}
