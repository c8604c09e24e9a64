/*
 * Runs one play session of a herd-crossing game: Awake reads saved progress and sizes the herd,
 * Start spawns the animals and chooses between the farm view and the menu, and Update turns a held
 * press into repeated Shoot calls. Each Shoot sends the next animal to the current target z. Once
 * every animal has gone, the camera advances, the first target and road are consumed, and either
 * the next crossing opens or Complete runs. ReportScore and NearMiss add score, while MakeGameOver
 * and Complete end the run; revive and double-star rewards go through rewarded-video callbacks.
 * Static fields carry score, stage and fever progress across scene reloads, and other scripts
 * reach this object through the static instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a later controller's Awake would overwrite it.
    /// </summary>
    public static GameController instance;
    
    public Transform cam;
    /// <summary>
    /// Index into balls of the next animal Shoot will send; it wraps to zero after the last one
    /// goes, and revive sets it to numBallsAcross.
    /// </summary>
    int ballIdx;
    public GameObject ball;
    /// <summary>
    /// Herd in launch order; AddBall and freed cage animals are inserted at the front, which shifts
    /// every existing index up by one.
    /// </summary>
    List<GameObject> balls=new List<GameObject>();
    public List<GameObject> ballModels;
    public GameObject gameOverPopup, completedPopup;
    public Text currLvlText, nextLvlText;
    public GameObject progressParent;
    public Image progressFill;
    public RectTransform progressOverlay;

    public Text scoreText;
    public GameObject gameUI;
    public Text gameOverScore, gameOverBest;

    bool hasRevived;

    int numCompleted;

    public Text bestText;

    /// <summary>
    /// Static, so it survives scene reloads; it is cleared on level 1, after a game over and after
    /// Complete.
    /// </summary>
    public static bool startAtFarm=true;

    public bool isGameOver;
    
    public GameObject textPopupPrefab;
    public Transform canvas;
    public GameObject farmPregameUI;
    public Text starText;
    public Text pregameLevelText;

    public Text pregameDescText;

    public GameObject farmTutPopup;
    public GameObject menuUI;

    public RectTransform stageBkground;
    public RectTransform stageFill;

    public GameObject stageParent;
    public RectTransform stageBkgroundComplete;
    public RectTransform stageFillComplete;

    public GameObject stageParentComplete;

    public GameObject farmNameParent;

    /// <summary>
    /// Seconds left to accept a revive; MakeGameOver resets it to 5 and Update counts it down.
    /// </summary>
    float reviveTimer = 5f;


    /// <summary>
    /// World z positions the herd runs to, nearest first; the head entry is removed as each
    /// crossing finishes, and an empty list means the level is done.
    /// </summary>
    public List<float> targets;
    /// <summary>
    /// The head entry is removed together with the head target when a crossing finishes; the next
    /// road's cage and saved animal are read at that point.
    /// </summary>
    public List<Road> roads;

    public GameObject pregamePopup;
    float shootSpeed = 5f;
    public Text completedText, upgradeButtonText;

    public GameObject starPopupPrefab;
    public InputField nameInput;
    public Text tempNameText, farmNameText;
    bool canShoot=true;

    public Button upgradeButton;

    public GameObject reviveButton;

    public Text reviveTimerText;

    public AudioSource scoreSound, gameOverSound;

    public Text retryButtonText;


    /// <summary>
    /// Herd size carried into the next scene when the tiny-loops flag is on; Complete writes the
    /// number of animals that finished.
    /// </summary>
    public static int lastNumBalls=5;

    int numBalls=5;

    
    public int levelNumber = 1;

    /// <summary>
    /// Distance the camera sits behind the current target; Setup copies cameraOffset.z into it, and
    /// the final crossing widens it to fit the whole herd.
    /// </summary>
    float camOffset = 3.6f;
    /// <summary>
    /// Static, so a run's score carries through reloaded scenes until MakeGameOver zeroes it.
    /// </summary>
    static int score;

    public Vector3 cameraOffset;
    public Vector3 cameraAngle;

    public GameObject farmStar;

    /// <summary>
    /// Counts down every frame; Update fires only when it is at or below zero, then sets it to
    /// shotDelay, which spaces out held-press shots.
    /// </summary>
    float shootTimer;
    float shotDelay = 0.15f;

    float animalGap = 0.4f;


    /// <summary>
    /// Unlockable chosen for each spawned animal, in spawn order; each one gets one saved credit
    /// when the level completes.
    /// </summary>
    List<AnimalUnlockManager.Unlockable> unlockables = new List<AnimalUnlockManager.Unlockable>();

    Vector3 camAdjustment;
    Vector3 camStartPos;
    float startCamZ;

    bool readyToPlay;

    int numStars;
    /// <summary>
    /// Z of the most recently consumed target; revive positions and fever effects are placed
    /// relative to it.
    /// </summary>
    float lastTargetZ;


    public Transform lastSeg;

    /// <summary>
    /// Animals that reported a score since the current crossing began; it is reset when the camera
    /// advances, and revive restores only the animals from this index on.
    /// </summary>
    int numBallsAcross;

    private void Awake() {
        instance = this;
        // The saved level drives herd size and text; level 1 always opens on the menu rather than
        // the farm.
        levelNumber = PlayerPrefs.GetInt("levelNumber", 1);
        if(levelNumber==1){
            startAtFarm=false;
        }
        numStars = PlayerPrefs.GetInt("stars",10);
        starText.text = numStars.ToString("n0");
        string farmName = PlayerPrefs.GetString("farmName","Player");
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm","[Player Name]",farmName);
        
        
        if(ABTestManager.TestingGameplaySpeedAndDifficultyIncrease){
            shootSpeed = 6.25f;
            shotDelay = 0.12f; 
            // Flagged pacing: for example, level 10 gives (int)(6.25+3)=9 animals, clamped to
            // 5..25.
            numBalls = Mathf.Clamp((int)(6.25f+levelNumber*0.3f),5,25);
        }
        else if(ABTestManager.TestingTinyLoops){
            // A zero score means a fresh run (or, under the reset flag, a fresh stage set), so the
            // herd restarts at 5; otherwise it keeps the count that finished last time.
            if(score==0 || (ABTestManager.TestingStagesResetOnComplete && stagesCompleted==0)){
                numBalls=5;
            }
            else{
                numBalls=lastNumBalls;
            }
        }
        else{
            // Level 1 gives (int)5.55=5 and level 10 gives (int)8.25=8; from level 33 the clamp
            // holds it at 15.
            numBalls = Mathf.Clamp((int)(5.25f+levelNumber*0.3f),5,15);
        }

        // stagesPerLevel is static, so it is rolled here only while it is still zero; Complete
        // re-rolls it when a level's stages are all done.
        if(stagesPerLevel==0){
            stagesPerLevel=GetStagesPerLevel();
        }
        

        // Pushed to Road's static field, and Road is reset, before Start spawns the herd.
        Road.numBalls = numBalls;
        Road.Reset();
        pregameLevelText.text = LocalizationManager.instance.GetLocalizedValueReplace("level","#",levelNumber.ToString());
        pregameDescText.text = "Rescue "+numBalls+" animals";

        DOTween.Init();

        if(ABTestManager.TestingSounds){
            hasSounds=true;
        }
        else{
            hasSounds=false;
        }
        

        if(ABTestManager.TestingCameraBehind){
            cameraOffset = new Vector3(0,5,3.6f);
            cameraAngle = new Vector3(50,0,0);
        }
        
        // Applied after the optional behind-camera override, so the overridden angle is the one
        // used.
        cam.transform.eulerAngles = cameraAngle;
    }

    public void SetReadyToPlay(bool b){
        readyToPlay=b;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound. Level 1 gives (int)3.72=3, so always 2
    /// stages; level 10 gives 4, so 2 or 3; from level 17 the cap of 5.6 gives 2 to 4.
    /// </summary>
    int GetStagesPerLevel(){
        return Random.Range(2,(int)(3.6f+Mathf.Min(2f,levelNumber*0.12f)));
    }

    public float GetAnimalGap(){
        return animalGap;
    }

    
    /// <summary>
    /// Persists the new total at once and plays a single star fly-in.
    /// </summary>
    public void AddStars(int amt){
        numStars+=amt;
        PlayerPrefs.SetInt("stars",numStars);
        starText.text = numStars.ToString("n0");
        InitStarPopup();
    }

    /// <summary>
    /// Live preview of the farm title while the name field is edited; nothing is saved here.
    /// </summary>
    public void UpdateFarmName(){
        tempNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm","[Player Name]",nameInput.text);
    }

    /// <summary>
    /// An empty field falls back to the same default name Awake uses when none is saved.
    /// </summary>
    public void DoneWithFarmTut(){
        string text = nameInput.text;
        if(text==string.Empty){
            text="Player";
        }
        FarmController.instance.SetFarmName(text);
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm","[Player Name]",text);
        farmTutPopup.SetActive(false);
    }


    /// <summary>
    /// Default rule gives 4 segments up to level 3, 5 from level 4 and 6 from level 8; the stages
    /// flag rolls from 4 up to one below a cap of 5..8.
    /// </summary>
    public static int GetNumSegs(int lvl){
        if(ABTestManager.TestingStages){
            return Random.Range(4,Mathf.Clamp((int)(5f+instance.levelNumber*0.25f),5,8));
        }
        return (Mathf.Clamp((int)(4f+instance.levelNumber*0.25f),4,6));
    }


    /// <summary>
    /// Leaves the farm view. From a farm start, the camera flies to the first target, and that
    /// target is consumed when it lands because Setup kept it; otherwise the camera returns to the
    /// z that GoToFarm stored. DOKill first stops any running tween on the pan transform, so the
    /// two moves don't overlap.
    /// </summary>
    public void GoToStart(){
        if(startAtFarm){
            farmPregameUI.SetActive(false);
            CameraPan.instance.transform.DOKill();
            CameraPan.instance.transform.DOMove(new Vector3(camStartPos.x,camStartPos.y,targets[0]-camOffset),1f).OnComplete(()=>{
                pregamePopup.SetActive(true);
                readyToPlay=true;
                lastTargetZ = targets[0];
                targets.RemoveAt(0);
            });
            CameraPan.instance.DisablePan();
        }
        else{
            farmPregameUI.SetActive(false);
            CameraPan.instance.transform.DOKill();
            CameraPan.instance.transform.DOMove(new Vector3(camStartPos.x,camStartPos.y,startCamZ),1f).OnComplete(()=>{
                pregamePopup.SetActive(true);
                readyToPlay=true;
            });
            CameraPan.instance.DisablePan();
        }
    }

    /// <summary>
    /// Stores the current camera z for GoToStart, then flies to frame the last target; panning is
    /// enabled only once the move ends.
    /// </summary>
    public void GoToFarm(){
        startCamZ = cam.transform.position.z;

        float tempTarget = targets[targets.Count-1];
        menuUI.SetActive(false);
        CameraPan.instance.transform.DOMove(new Vector3(cameraOffset.x+1,cameraOffset.y,tempTarget-cameraOffset.z),1f).OnComplete(()=>{
            CameraPan.instance.EnablePan();
            farmPregameUI.SetActive(true);
            pregamePopup.SetActive(false);
            RefreshUpgradeButton();
            VoodooSauce.HideCrossPromo();
        });
    }

    bool hasStarted;

    /// <summary>
    /// Runs once per scene, on the first accepted press; hasStarted guards against repeat calls
    /// from Update.
    /// </summary>
    void StartGame(){
        if(hasStarted){
            return;
        }
        hasStarted=true;
        bestText.gameObject.SetActive(false);
        pregamePopup.SetActive(false);
        VoodooSauce.HideCrossPromo();

        if(ABTestManager.TestingNearMissFever){
            feverParent.SetActive(true);
        }
    }

    private void Start()
    {
        Application.targetFrameRate=60;
        VoodooSauce.ShowGDPRBanner();
        // Setup places the camera at the first target, which the aspect adjustment below then
        // offsets, so it must run first.
        Setup();
        gameOverPopup.SetActive(false);
        completedPopup.SetActive(false);
        gameUI.SetActive(true);
        farmTutPopup.SetActive(false);
        menuUI.SetActive(false);
        doubleStarButton.SetActive(false);

        if(ABTestManager.TestingNearMissFever){
            feverParent.SetActive(false);
            nearMissFeverButton.SetActive(false);
            nearMissFeverFill.fillAmount=0;

            // Restores the fever meter from the static count, e.g. 3 near misses gives 0.6. At 5
            // or more the button shows and pulses in an endless loop, and any old loop is killed
            // first.
            nearMissFeverFill.fillAmount = 1f*nearMissCount/5;

            if(nearMissCount>=5){
                nearMissFeverButton.SetActive(true);
                if(feverButtonSeq!=null){
                    feverButtonSeq.Kill();
                }
                feverButtonSeq=DOTween.Sequence();
                feverButtonSeq.Append(nearMissFeverButton.transform.DOScale(Vector3.one*1.1f,0.25f));
                feverButtonSeq.Append(nearMissFeverButton.transform.DOScale(Vector3.one,0.25f));
                feverButtonSeq.SetLoops(-1);
            }
        }
        else{
            feverParent.SetActive(false);
        }

        if(ABTestManager.TestingStages==false){
            progressParent.SetActive(true);
            stageParent.SetActive(false);
            progressFill.fillAmount = 0.0f;
        }
        else{
            stageParent.SetActive(true);
            progressParent.SetActive(false);
            // Each stage is 122 units wide: 3 stages make a 366-wide background, and one completed
            // stage makes a 122-wide fill.
            stageBkground.sizeDelta = new Vector2(122*stagesPerLevel,stageBkground.sizeDelta.y);
            stageFill.sizeDelta = new Vector2(122*stagesCompleted,stageFill.sizeDelta.y);
            progressFill.fillAmount = (1f*stagesCompleted)/stagesPerLevel;
        }


        int numSegs = GetNumSegs(levelNumber);
        // The overlay is 40 units per segment, scaled so its drawn width stays 128: four segments
        // give 160 units wide at 0.8 scale.
        float widthMultiplier = 128f/(numSegs*40);
        progressOverlay.sizeDelta = new Vector2(40*numSegs,progressOverlay.sizeDelta.y);
        progressOverlay.localScale = new Vector2(widthMultiplier,progressOverlay.localScale.y);

        currLvlText.text = LocalizationManager.instance.GetLocalizedValueReplace("level","#",levelNumber.ToString());
        nextLvlText.text = (levelNumber+1).ToString();
        scoreText.text = score.ToString("n0");
        bestText.gameObject.SetActive(true);
        int best = PlayerPrefs.GetInt("best",0);
        bestText.text = LocalizationManager.instance.GetLocalizedValueReplace("best","#",best.ToString("n0"));

        camAdjustment = new Vector3(0,0,0);
        // Screens taller than 1.9:1, such as 2436x1125 at about 2.17, raise the camera by 0.7 and
        // move it 0.4 back along its own forward axis.
        if((1f*Screen.height/Screen.width)>1.9f){
            camAdjustment = new Vector3(0,0.7f,-0.4f);
        }
        cam.transform.Translate(Vector3.up*camAdjustment.y);
        cam.transform.Translate(Vector3.right*camAdjustment.x);
        cam.transform.Translate(Vector3.forward*camAdjustment.z);

        // Recorded after the adjustment, so GoToStart returns to the corrected height.
        camStartPos = cam.transform.position;

        // Shooting stays off until Setup's delayed CanShootTrue, and Update also waits for
        // readyToPlay.
        canShoot=false;

        VoodooSauce.OnGameStarted();
        // A farm start frames the last target; the behind-camera layout drops the extra 1 unit of
        // x.
        if (startAtFarm){
            float tempTarget = targets[targets.Count-1];
            if(ABTestManager.TestingCameraBehind){
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x,cameraOffset.y,tempTarget-cameraOffset.z);
            }
            else{
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x+1,cameraOffset.y,tempTarget-cameraOffset.z);
            }
            CameraPan.instance.EnablePan();
            farmPregameUI.SetActive(true);
            pregamePopup.SetActive(false);
            RefreshUpgradeButton();
            VoodooSauce.HideCrossPromo();
        }
        else{
            farmPregameUI.SetActive(false);
            pregamePopup.SetActive(false);
            VoodooSauce.ShowCrossPromo();
            menuUI.SetActive(true);
        }
        upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();
        
        
        if(ABTestManager.TestingStarLane){
            farmStar.SetActive(false);
        }
    }

    /// <summary>
    /// Menu route into play; Setup already consumed the first target on this route, so no camera
    /// move is needed.
    /// </summary>
    public void PlayGame(){
        pregamePopup.SetActive(true);
        menuUI.SetActive(false);
        readyToPlay=true;
        VoodooSauce.HideCrossPromo();
    }

    /// <summary>
    /// Spends stars only when they cover the cost; the cost is read again after Upgrade, so the
    /// label shows the next price.
    /// </summary>
    public void UpgradeFarm(){
        if(FarmController.instance.GetUpgradeCost()<=numStars){
            numStars-=FarmController.instance.GetUpgradeCost();
            PlayerPrefs.SetInt("stars",numStars);
            FarmController.instance.Upgrade();
            upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();
            starText.text = numStars.ToString();
        }
        RefreshUpgradeButton();
    }


	/// <summary>
	/// Spawns the herd 5 units behind the first target with 0.5 spacing and tweens each animal to
	/// its queue slot over 2 seconds; for example, animal 3 goes from 6.5 to 1.2 units behind the
	/// target. Shooting is enabled after the same 2 seconds.
	/// </summary>
	void Setup(){
        for(int i=0;i<numBalls;i++){
            GameObject tempObj;

            if(ABTestManager.TestingAnimalUnlocks){
                // The same random index selects from both lists, so the recorded unlockable pairs
                // with the spawned model by position.
                List<AnimalUnlockManager.Unlockable> tempUnlockables = AnimalUnlockManager.instance.GetUnlockedUnlockables();
                List<GameObject> tempAnimalModels = AnimalUnlockManager.instance.GetUnlockedAnimalModels();
                int rndIdx = Random.Range(0,tempAnimalModels.Count);
                unlockables.Add(tempUnlockables[rndIdx]);
                tempObj = Instantiate(tempAnimalModels[rndIdx],new Vector3(0,0.055f,targets[0]-0.5f*i-5),Quaternion.identity);
            }
            else{
                tempObj = Instantiate(ballModels[Random.Range(0,ballModels.Count)],new Vector3(0,0.055f,targets[0]-0.5f*i-5),Quaternion.identity);
            }
            // tempObj is a fresh local on each iteration, so every callback idles its own animal.
            tempObj.transform.DOMoveZ(targets[0]-animalGap*i,2f).OnComplete(()=>{
                tempObj.GetComponent<Animator>().SetTrigger("Idle");
            });
            balls.Add(tempObj);
            AnimateRun(tempObj);
        }

        
        canShoot=false;
        

        Invoke("CanShootTrue",2);

        // The camera sits cameraOffset.z behind the first target, and camOffset starts from the
        // same value.
        cam.transform.position = new Vector3(cameraOffset.x,cameraOffset.y,targets[0]-cameraOffset.z);
        camOffset = cameraOffset.z;

        // On the menu route the first target is consumed now; from the farm, GoToStart does it
        // after its camera move.
        if(startAtFarm==false){
            lastTargetZ=targets[0];
            targets.RemoveAt(0);
        }

        if(ABTestManager.TestingStages){
            // Decor count is capped at 30, however many animals the stage set has collected.
            AddAnimalsToFarm(Mathf.Min(30,numAnimalsInFarm));
        }
        
    }

    /// <summary>
    /// Counts every arrival, even after game over, so revive knows how many animals already
    /// crossed; score grows only while playing, by levelNumber per animal.
    /// </summary>
    public void ReportScore(){
        numBallsAcross++;
        if(isGameOver){
            return;
        }
        score+=levelNumber;
        InitText("+"+levelNumber,-125);
        if(SettingsController.hapticEnabled){
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
        }
        if(hasSounds && SettingsController.soundOn){
            // Pitch climbs 0.03 per arrival in the crossing: the 10th arrival plays at 1.05, and
            // from about the 27th it stays at the 1.55 cap.
            scoreSound.pitch = 0.75f+Mathf.Min(0.8f,numBallsAcross*0.03f);
            scoreSound.Play(); 
        }
    }

    /// <summary>
    /// Inserting at the front shifts every index, including the one Shoot will use next.
    /// </summary>
    public void AddBall(GameObject b){
        balls.Insert(0,b);
    }


    /// <summary>
    /// Flies from (0,-200) to (90,-40) over 0.75s, fades out between 0.5s and 0.75s, and is
    /// destroyed on arrival.
    /// </summary>
    void InitStarPopup(){
        GameObject textPopup = Instantiate(starPopupPrefab);
        textPopup.transform.SetParent(canvas,false);
        textPopup.transform.localScale = Vector3.one;

        RectTransform textRT = textPopup.GetComponent<RectTransform>();
        textRT.anchoredPosition = new Vector2(0,-200);
        DOTween.To(()=>textRT.anchoredPosition, x=>textRT.anchoredPosition=x, new Vector2(90,-40),0.75f).OnComplete(()=>{
            Destroy(textPopup);
        });

        textPopup.GetComponent<CanvasGroup>().DOFade(0,0.25f).SetDelay(0.5f);
    }

    /// <summary>
    /// Rises 50 units over one second, turns clear over the last 0.3s, then destroys itself.
    /// </summary>
    void InitText(string s,float startY)
    {
        GameObject textPopup = Instantiate(textPopupPrefab);
        textPopup.transform.SetParent(canvas,false);
        textPopup.transform.localScale = Vector3.one;

        RectTransform textRT = textPopup.GetComponent<RectTransform>();
        Text text = textPopup.GetComponent<Text>();
        textRT.anchoredPosition = new Vector2(0,startY);
        DOTween.To(()=>textRT.anchoredPosition, x=>textRT.anchoredPosition=x, new Vector2(0,startY+50),1f).OnComplete(()=>{
            Destroy(textPopup);
        });

        text.DOColor(Color.clear,0.3f).SetDelay(0.7f);
      
        text.text = s;
    }

    /// <summary>
    /// Places copies in a 3.5 by 4 area starting 8.5 units before lastSeg, parented so they follow
    /// it; disabling Ball and the collider and removing the Rigidbody leaves them as scenery.
    /// </summary>
    void AddAnimalsToFarm(int n){
        for(int i=0;i<n;i++){
            GameObject newAnimal = Instantiate(ballModels[Random.Range(0,ballModels.Count)]);
            Vector3 targetPosition=new Vector3(0,0,lastSeg.position.z-8.5f)+Vector3.forward*3.5f*Random.value+Vector3.right*Random.Range(-2f, 2f);
            newAnimal.transform.position = targetPosition;
            newAnimal.transform.eulerAngles = new Vector3(0,180,0);
            newAnimal.transform.parent = lastSeg;
            newAnimal.GetComponent<Ball>().enabled=false;
            newAnimal.GetComponent<Collider>().enabled=false;
            Destroy(newAnimal.GetComponent<Rigidbody>());
        }
        
    }

    public void MakeGameOver(){
        // Guarded by isGameOver, so repeated calls end the run only once.
        if(isGameOver){
            return;
        }
        print("make game over");
        
        isGameOver=true;
        cam.transform.DOKill();
        // With stages, the game UI stays so the stage bar remains visible; only the score text is
        // hidden.
        if(ABTestManager.TestingStages==false){
            gameUI.SetActive(false);
        }
        else{
            scoreText.gameObject.SetActive(false);
        }
        gameOverScore.text = score.ToString("n0");
        int best = PlayerPrefs.GetInt("best",0);
        if(score>best){
            best=score;
            PlayerPrefs.SetInt("best",best);
        }
        gameOverBest.text = LocalizationManager.instance.GetLocalizedValueReplace("best","#",best.ToString("n0"));

        Invoke("ShowGameOverPopup",0.5f);
        bestText.gameObject.SetActive(false);
        
        VoodooSauce.OnGameFinished(false,score);
        // Score, stage progress and farm count are stashed before the static values are zeroed, so
        // a revive can restore them; without a revive, the next scene starts from zero.
        scoreBeforeGameOver=score;
        stagesCompleteBeforeGameOver=stagesCompleted;

        score=0;
        stagesCompleted=0;
        nearMissCount=0;


        if(SettingsController.hapticEnabled){
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);
        }

        // Cleared so the reloaded scene opens on the menu.
        startAtFarm=false;

        // Revive is offered at most once per scene, and only when a rewarded video is ready.
        if(VoodooSauce.IsRewardedVideoAvailable() && hasRevived==false){
            reviveButton.SetActive(true);
        }
        else{
            reviveButton.SetActive(false);
        }

        reviveTimer=5;

        numAnimalsInFarmBeforeGameOver=numAnimalsInFarm;
        numAnimalsInFarm=0;

        Social.ReportScore(scoreBeforeGameOver, "animalrescue.bestscore", ReportScoreCallback);

        if(hasSounds && SettingsController.soundOn){
            gameOverSound.Play();
        }

        if(LocalizationManager.instance.GetCurrentLanguage()=="en" && ABTestManager.TestingTryAgainButton){
            // Turning off the localization component stops it from replacing the English override.
            retryButtonText.GetComponent<LocalizedText>().enabled=false;
            retryButtonText.text = "Try again";
        }
    }

    void ReportScoreCallback(bool success){
        if (success) {
            print("score submission sucessfull");
        } else {
            print("score submission failed");
        }
    }

    /// <summary>
    /// Invoked 0.5s after the run ends.
    /// </summary>
    void ShowGameOverPopup(){
        gameOverPopup.SetActive(true);
    }

    /// <summary>
    /// A near miss pays 10 per level, e.g. 30 at level 3. While fever is inactive it also fills the
    /// meter by a fifth, and the fifth near miss fills it and starts the pulsing button.
    /// </summary>
    public void NearMiss(){
        if(isGameOver){
            return;
        }
        string s = LocalizationManager.instance.GetLocalizedValue("near_miss");
        InitText(s+"\n+"+10*levelNumber,-200);
        score+=10*levelNumber;
        if(SettingsController.hapticEnabled){
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
        }

        if(ABTestManager.TestingNearMissFever){
            if(nearMissFeverOn==false){
                nearMissCount++;
                nearMissFeverFill.fillAmount = 1f*nearMissCount/5;

                if(nearMissCount>=5){
                    nearMissFeverButton.SetActive(true);
                    if(feverButtonSeq!=null){
                        feverButtonSeq.Kill();
                    }
                    feverButtonSeq=DOTween.Sequence();
                    feverButtonSeq.Append(nearMissFeverButton.transform.DOScale(Vector3.one*1.1f,0.15f));
                    feverButtonSeq.Append(nearMissFeverButton.transform.DOScale(Vector3.one,0.15f));
                    feverButtonSeq.SetLoops(-1);
                }
            }
        }
    }


    /// <summary>
    /// nearMissCount is static, so the charge survives reloads until a game over or until the fever
    /// is fired.
    /// </summary>
    bool nearMissFeverOn;
    static int nearMissCount;

    public GameObject nearMissFeverButton;

    public Image nearMissFeverFill;

    public GameObject feverChargeUp, feverBurst;

    public GameObject feverParent;

    public GameObject doubleStarButton;

    public Text doubleStarNumText, doubleStarTimerText;


    /// <summary>
    /// Static stage progress within the current level, kept across scene reloads.
    /// </summary>
    static int stagesCompleted;
    static int stagesPerLevel;

    /// <summary>
    /// Static count of animals saved over a level's completed stages; it feeds the decor in Setup.
    /// </summary>
    static int numAnimalsInFarm;

    public static bool hasSounds;

    int numBallsInRow;
    int scoreBeforeGameOver;
    int stagesCompleteBeforeGameOver;
    int numAnimalsInFarmBeforeGameOver;
    /// <summary>
    /// Looping pulse tweens, kept so each can be killed before a new one starts.
    /// </summary>
    Sequence feverButtonSeq, doubleStarsSeq, upgradeButtonSeq;

    public bool IsFeverOn(){
        return nearMissFeverOn;
    }

    /// <summary>
    /// Spends the charge, shows the charge-up at the last crossing and shakes the camera for 2s
    /// while ShootWithDelay waits; Update refuses presses while the flag is set.
    /// </summary>
    public void EnableNearMissFever(){
        nearMissFeverOn = true;
        nearMissCount=0;
        nearMissFeverButton.SetActive(false);
        nearMissFeverFill.fillAmount=0;


        feverChargeUp.SetActive(true);
        feverChargeUp.transform.position = new Vector3(0,0.5f,lastTargetZ);
        feverBurst.transform.position = new Vector3(0,0.5f,lastTargetZ);

        cam.transform.DOShakePosition(2f,0.1f,10,90,false,false);

        feverButtonSeq.Kill();
        nearMissFeverButton.transform.localScale = Vector3.one;

        StartCoroutine(ShootWithDelay());
    }

    /// <summary>
    /// Called when a crossing finishes, so the fever lasts until the camera advances.
    /// </summary>
    void DisableNearMissFever(){
        if(nearMissFeverOn){
            nearMissFeverOn=false;
            nearMissFeverButton.SetActive(false);
        }
        
    }

    /// <summary>
    /// After the 2s charge, kills camera tweens, including the shake, then calls Shoot once for
    /// each animal not yet sent, spaced by shotDelay.
    /// </summary>
    IEnumerator ShootWithDelay(){
        yield return new WaitForSeconds(2);

        feverChargeUp.SetActive(false);
        feverBurst.SetActive(true);
        feverBurst.GetComponent<ParticleSystem>().Emit(60);

        cam.transform.DOKill();

        for (int i = ballIdx; i < balls.Count; i++)
        {
            Shoot();
            yield return new WaitForSeconds(shotDelay);
        }
        
    }

    /// <summary>
    /// Ends the crossing sequence as a win; setting isGameOver blocks further input and a second
    /// call.
    /// </summary>
    public void Complete(){
        if(isGameOver){
            return;
        }
        isGameOver=true;
        completedPopup.SetActive(true);

        // Without stages, each completion is a full level: the new level number is saved, and the
        // naming popup appears on level 1 unless the no-naming flag is set.
        if(ABTestManager.TestingStages==false){
            if(ABTestManager.TestingAnimalUnlocks){
                AnimalUnlockManager.instance.ReportNewLevel(levelNumber+1);
            }

            if(levelNumber==1 && ABTestManager.TestingNoFarmNaming==false){
                farmTutPopup.SetActive(true);
            }
            else if(ABTestManager.TestingAnimalUnlocks && AnimalMenu.instance.ConditionalShowNewAnimalPopup()){
                AnimalMenu.instance.Refresh();
            }
            levelNumber++;
            PlayerPrefs.SetInt("levelNumber",levelNumber);

            stageParentComplete.SetActive(false);
            farmNameParent.SetActive(true);
            if(LocalizationManager.instance.GetCurrentLanguage()=="en"){
                completedText.text = "You rescued "+balls.Count.ToString()+" animals!";
            }
            else{
                completedText.text = string.Empty;
            }
        }
        else{
            farmNameParent.SetActive(false);
            stageParentComplete.SetActive(false);
            // Stage fill grows by 122 units over 1.5s, e.g. from 244 to 366 on the third stage;
            // the lambdas capture xSize and tween it directly.
            int xSize = 122*stagesCompleted;
            DOTween.To(()=>xSize,x=>xSize=x,122*(1+stagesCompleted),1.5f).OnUpdate(()=>{
                stageFill.sizeDelta = new Vector2(xSize,stageFill.sizeDelta.y);
            });
            // Counted before the increment. Once all stages are done, the level advances, a new
            // stage count is rolled and the farm count clears.
            numAnimalsInFarm+=balls.Count;
            stagesCompleted++;
            progressFill.fillAmount = (1f*stagesCompleted)/stagesPerLevel;

            if(LocalizationManager.instance.GetCurrentLanguage()=="en"){
                // Uses the incremented count, e.g. Stage 2/3 Completed.
                completedText.text = ("Stage "+stagesCompleted)+"/"+(stagesPerLevel)+" Completed";
            }
            else{
                completedText.text = (stagesCompleted)+"/"+(stagesPerLevel);
            }

            if(stagesCompleted>=stagesPerLevel){
                if(levelNumber==1){
                    farmTutPopup.SetActive(true);
                }
                stagesCompleted=0;
                levelNumber++;
                PlayerPrefs.SetInt("levelNumber",levelNumber);
                stagesPerLevel = GetStagesPerLevel();
                numAnimalsInFarm=0;
            }
        }
        VoodooSauce.OnGameFinished(true,score);
        
        CameraPan.instance.EnablePan();
        farmPregameUI.SetActive(true);
        startAtFarm=false;
        RefreshUpgradeButton();

        // Includes any animals freed from cages, so in tiny-loops mode the next herd grows.
        lastNumBalls=balls.Count;

        

        if(ABTestManager.TestingAnimalUnlocks){
            foreach(AnimalUnlockManager.Unlockable u in unlockables){
                u.AddNumSaved(1);
            }
        }



        if(ABTestManager.TestingNearMissFever){
            feverParent.SetActive(false);
        }


        // The double-star button pulses only when upgrading is not affordable.
        if(ABTestManager.TestingDoubleStars && VoodooSauce.IsRewardedVideoAvailable()){
            doubleStarNumText.text = "+"+balls.Count.ToString();
            doubleStarButton.SetActive(true);

            if(doubleStarsSeq!=null){
                doubleStarsSeq.Kill();
            }
            if(upgradeButton.interactable==false){
                doubleStarsSeq=DOTween.Sequence();
                doubleStarButton.transform.localScale = Vector3.one;
                doubleStarsSeq.Append(doubleStarButton.transform.DOScale(Vector3.one*1.15f,0.5f));
                doubleStarsSeq.Append(doubleStarButton.transform.DOScale(Vector3.one,0.5f));
                doubleStarsSeq.SetLoops(-1);
            }
        }
    }

    /// <summary>
    /// Kills the previous pulse first so loops never stack. The button hides once upgrades run out,
    /// pulses when stars cover the cost, and is greyed out otherwise.
    /// </summary>
    void RefreshUpgradeButton(){
        if(upgradeButtonSeq!=null){
            upgradeButtonSeq.Kill();
        }

        if((ABTestManager.TestingFarmOptions==false && FarmController.instance.upgradeNumber>=FarmController.instance.GetMaxUpgradeNumber())
            || (ABTestManager.TestingFarmOptions==true && FarmUpgradeSelectionManager.instance.HasMoreUpgrades()==false)){
            
            upgradeButton.gameObject.SetActive(false);
        }
        else if(numStars>=FarmController.instance.GetUpgradeCost()){
            upgradeButton.interactable=true;

            upgradeButtonSeq=DOTween.Sequence();
            upgradeButton.transform.localScale = Vector3.one;
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one*1.15f,0.5f));
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one,0.5f));
            upgradeButtonSeq.SetLoops(-1);
        }
        else{
            upgradeButton.interactable=false;
        }
    }

    /// <summary>
    /// Sends the animal at ballIdx to its slot at the current target and moves the rest forward;
    /// once every animal has gone, the camera advances and the next crossing or Complete follows.
    /// </summary>
    public void Shoot()
    {
        // Captured as locals because ballIdx moves on before the tween callback runs.
        GameObject a = balls[ballIdx];
        int bIdx = ballIdx;


        lastRoad = roads[0];


        

        // Queue slot behind the target: target 20, index 2 and gap 0.4 give 19.2. On the final
        // road every animal heads to one point, e.g. 18.9 for five animals, then scatters.
        float tempTarget = targets[0]-ballIdx*animalGap;
        if(targets.Count==1){
            tempTarget = targets[0]-(balls.Count-1)*animalGap+0.5f;
        }
        // Time is distance over speed, so every animal runs at a constant pace.
        float moveTime = (tempTarget-balls[ballIdx].transform.position.z)/shootSpeed;

        bool isFinalRoad = targets.Count==1;

        balls[ballIdx].transform.DOMoveZ(tempTarget,moveTime).SetEase(Ease.Linear).OnComplete(()=>{
            a.GetComponent<Animator>().SetTrigger("Idle");

            if(isFinalRoad){
                // Each animal wanders to a random spot up to 3.5 ahead and 2 to either side at 2
                // units per second, then turns round and jumps.
                Vector3 targetPosition = balls[bIdx].transform.position+Vector3.forward*3.5f*Random.value+Vector3.right*Random.Range(-2f, 2f);
                float time = (targetPosition-balls[bIdx].transform.position).magnitude/2;
                balls[bIdx].transform.DOLookAt(targetPosition,0.1f);
                balls[bIdx].transform.DOMove(targetPosition,time).OnComplete(()=>{
                    a.transform.DORotate(new Vector3(0,180,0),0.5f);
                    a.GetComponent<Animator>().SetTrigger("Jump");
                });
            }
            else{
                // Arrivals turn to face back. When the last one lands, the others turn forward
                // again in 0.12s steps, starting with the one just ahead of it.
                if(bIdx!=balls.Count-1){
                    a.transform.DORotate(new Vector3(0,180,0),0.5f);
                }
                else{
                    if(targets.Count>0){
                        for(int i = balls.Count-2;i>=0;i--){
                            balls[i].transform.DOKill();
                            balls[i].transform.DORotate(new Vector3(0,0,0),0.35f).SetDelay((balls.Count-i-2)*0.12f);
                        }
                    }
                    else if(targets.Count==0){
                        StartCoroutine(AllAnimalsJump());
                    }
                }
            }
            

            scoreText.text = score.ToString("n0");
        });

        AnimateRun(balls[ballIdx]);

        // Remaining animals step up one gap within one shot interval, which keeps the queue
        // closed.
        for(int i=ballIdx+1;i<balls.Count;i++){
            balls[i].transform.DOMoveZ(balls[i].transform.position.z+animalGap,shotDelay).SetEase(Ease.Linear);
        }

        ballIdx++;

        // Last animal sent: shooting pauses until the camera move finishes.
        if(ballIdx>=balls.Count){
            ballIdx=0;

            canShoot=false;
            if(targets.Count==1){
                // Final camera distance fits the herd: five animals give 5*0.4+4.75=6.75.
                camOffset=balls.Count*animalGap+4.75f;
            }
            else{
                camOffset=cameraOffset.z;
            }
            // Duration is 0.12s per animal but never under 1s: five animals give 0.6, which is
            // raised to 1. The final move is also 1s.
            float camMoveTime = (balls.Count*0.12f);
            if(targets.Count==1){
                camMoveTime = 0.5f;
            }

            if(ABTestManager.TestingNearMissFever){
                feverParent.SetActive(false);
            }

            cam.DOMoveZ(targets[0]-camOffset,Mathf.Max(1,camMoveTime)).SetDelay(0.5f).OnComplete(()=>{
                // The target and road are consumed only when the camera arrives, so the next
                // road's cage is read here.
                lastTargetZ=targets[0];
                targets.RemoveAt(0);
                roads.RemoveAt(0);
                lastWasCage=false;

                if(ABTestManager.TestingNearMissFever){
                    feverParent.SetActive(true);
                    DisableNearMissFever();
                }

                if(targets.Count==0){
                    Complete();
                }
                else if(roads[0].cage!=null){
                    roads[0].cage.transform.DOMoveY(15,3);
                    roads[0].savedAnimal.transform.DORotate(new Vector3(0,0,0),0.5f).SetDelay(0.1f);
                    balls.Insert(0,roads[0].savedAnimal);
                    Invoke("CanShootTrue",0.6f);
                    lastWasCage=true;
                }
                else{
                    canShoot=true;
                }
                numCompleted++;

                if(ABTestManager.TestingStages==false){
                    // Progress is crossings done over Spawner's segment total, e.g. 2 of 4 gives
                    // 0.5.
                    progressFill.fillAmount = (1f*numCompleted)/Spawner.targetNumSegs;
                }
                numBallsAcross=0;
            });
        }        
    }

    /// <summary>
    /// Staggers the jumps by 0.15s after a 0.25s pause.
    /// </summary>
    IEnumerator AllAnimalsJump(){
        yield return new WaitForSeconds(0.25f);
        for(int i=0;i<balls.Count;i++){
            balls[i].GetComponent<Animator>().SetTrigger("Jump");
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Sets every trigger among Run, Fly and Walk that the animator declares, so models with
    /// different controllers all start moving.
    /// </summary>
    void AnimateRun(GameObject animal){
        Animator animator = animal.GetComponent<Animator>();
        for(int i = 0;i<animator.parameters.Length;i++){
            if(animator.parameters[i].name=="Run"){
                animator.SetTrigger("Run");
            }
            else if(animator.parameters[i].name=="Fly"){
                animator.SetTrigger("Fly");
            }
            else if(animator.parameters[i].name=="Walk"){
                animator.SetTrigger("Walk");
            }  
        }
    }

    /// <summary>
    /// The button hides at once, whether or not the video finishes.
    /// </summary>
    public void DoubleStars(){
        VoodooSauce.ShowRewardedVideo(DoubleStarsRVCallback);
        doubleStarButton.SetActive(false);
    }

    /// <summary>
    /// Adds one more star per animal, persists the total and staggers the popups by 0.1s.
    /// </summary>
    public void DoubleStarsRVCallback(bool completedRV){
        if(completedRV)
        {
            numStars+=balls.Count;
            PlayerPrefs.SetInt("stars",numStars);
            starText.text = numStars.ToString("n0");

            for(int i=0;i<balls.Count;i++){
                Invoke("InitStarPopup",i*0.1f);
            }
            RefreshUpgradeButton();
        }
        else{
            //no reward
        }
    }

    /// <summary>
    /// Returns the animals not yet across to their queue slots at the last target. With 2 across
    /// and target 20, animals 2, 3 and 4 go to 20, 19.6 and 19.2, plus one gap if a cage animal was
    /// added.
    /// </summary>
    public void ReviveRVCallback(bool completedRV){
        if(completedRV)
        {
            float additionalOffset = 0;
            if(lastWasCage){
                additionalOffset= animalGap;
            }

            for(int i=numBallsAcross;i<balls.Count;i++){
                balls[i].transform.DOKill();
                balls[i].transform.position = new Vector3(0,balls[i].transform.position.y,lastTargetZ-(i-numBallsAcross)*animalGap+additionalOffset);
                balls[i].GetComponent<Animator>().SetTrigger("Idle");
                balls[i].transform.eulerAngles = Vector3.zero;
                balls[i].GetComponent<Ball>().Revive();
            }
            roads[0].ClearSpawned();

            cam.position = new Vector3(cam.position.x,cam.position.y,lastTargetZ-camOffset);

            // Shooting resumes from the first animal that hadn't crossed.
            ballIdx=numBallsAcross;

            isGameOver=false;
            gameUI.SetActive(true);
            gameOverPopup.SetActive(false);

            canShoot=true;
            hasRevived=true;

            // Restores the values MakeGameOver stashed before zeroing.
            score = scoreBeforeGameOver;
            stagesCompleted = stagesCompleteBeforeGameOver;
            numAnimalsInFarm = numAnimalsInFarmBeforeGameOver;

            scoreText.gameObject.SetActive(true);

            scoreText.text = score.ToString("n0");

            stageFill.sizeDelta = new Vector2(122*stagesCompleted,stageFill.sizeDelta.y);
        }
        else{
            // An unfinished video withdraws the revive offer.
            reviveButton.SetActive(false);
        }
    }

    public void Revive(){
        VoodooSauce.ShowRewardedVideo(ReviveRVCallback);
    }

    /// <summary>
    /// The scene reload keeps static fields, so the next run starts from the values MakeGameOver
    /// left.
    /// </summary>
    public void Retry(){
        VoodooSauce.ShowInterstitial(MyInterstitialCompleteCallback, false);
        SceneManager.LoadScene("PlayScene");
    }

    void MyInterstitialCompleteCallback(){
    }

    void CanShootTrue(){
        canShoot=true;
    }

    bool lastWasCage;
    Road lastRoad;

    

    void Update()
    {
        // A held press shoots repeatedly, at most once per shotDelay, once play is ready and while
        // no fever volley is running.
        if(Input.GetMouseButton(0) && canShoot && isGameOver==false && shootTimer<=0 && readyToPlay && nearMissFeverOn==false){
            if(hasStarted==false){
                StartGame();
            }
            Shoot();
            shootTimer=shotDelay;
        }
        shootTimer-=Time.deltaTime;

        if(isGameOver){
            reviveTimer-=Time.deltaTime;
            // Shows whole seconds rounded up, so 4.2 shows 5; below zero the offer is withdrawn.
            reviveTimerText.text = Mathf.CeilToInt(reviveTimer).ToString();
            if(reviveTimer<0){
                reviveButton.SetActive(false);
            }
        }
    }
}
