/*
 * Runs one driving session in Unity. Awake picks the chosen car object, attaches it under the
 * player Car and copies its box collider, and Start finds the score and difficulty text meshes;
 * Start relies on carModel having been set in Awake. Each frame, score grows while the car drifts
 * inside at least one point zone, and SetScore then raises difficulty and grants score-based
 * lives. Crashes cost a life and trigger a flickering invulnerable spell, and at zero lives a
 * delayed coroutine saves the top score, reports results, shows the death screen and sometimes an
 * ad. The UI buttons call the public handlers to pause, reset, exit or toggle music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {

	/// <summary>
	/// Length in seconds of each visible or hidden phase of the invulnerability flicker.
	/// </summary>
	private const float basicFlickTime = 0.2f;

	/// <summary>
	/// Static, so it is shared across instances and scenes; Awake sets it back to false each time
	/// this scene loads.
	/// </summary>
	public static bool isOrthoCamera = false;

	/// <summary>
	/// Base drifting rate; SetDifficulty adds Difficulty to it, so with 10 at difficulty 3 the car
	/// earns 13 points per second.
	/// </summary>
	public int ScorePerSecond = 10;

	/// <summary>
	/// Score span of one difficulty level; with 100, a score of 250 maps to level (250 + 100) / 100
	/// = 3.
	/// </summary>
	public int DifficultyJumps = 100;

	/// <summary>
	/// Seconds between refreshes of the score text, so the mesh is not rebuilt every frame.
	/// </summary>
	public float ScoreUpdateDelay = 1.0f;

	/// <summary>
	/// InitializeLives shows the first TotalLives entries of Lives and sets lifeCount to this
	/// value.
	/// </summary>
	public int TotalLives = 3;
	public float InvulTimeAfterCrash = 2.0f;

	public Transform CarCrashedParticleEmiter;

	public Transform CarSpawnPosition;

	public Transform Car;

	public Transform CarMeshObject;

	public AudioSource BumpAudioObject;

	public AudioSource CoinPickupAudio;

	public Transform[] Lives;

	public Transform DeathScreen;

	public Text DeathScreenCurrentScore;

	public Text DeathScreenBestScore;

	public Text DeathScreenRank;

	public Transform StartScreen;

	public GameObject StaticBuildings;

	public GameObject DefaultCar;

	public GameObject CoinsCountText;
	public GameObject PauseMenu;

	public GameObject LoadingScreen;

	public AudioSource Music;

	public Image MusicButton;

	public Sprite MusicOn;
	public Sprite MusicOff;

	/// <summary>
	/// Each full multiple of this score grants one extra life through CheckLifeAddPerScore, up to
	/// MaxLives.
	/// </summary>
	public int ScoreToGetLife = 500;
	public int MaxLives = 5;

	public TrailRendererHelper[] SkidMarks;

	/// <summary>
	/// Also indexes Lives: decreases animate Lives[lifeCount - 1] and increases animate
	/// Lives[lifeCount], each before the count changes.
	/// </summary>
	private int lifeCount = 3;

	/// <summary>
	/// Score-based life grants counted this run; it rises even when IncreaesLifeCount refuses
	/// because MaxLives is reached, so a refused grant is not retried.
	/// </summary>
	private int livesAdded;

	private float scorePerSecondFinal;

	/// <summary>
	/// Integer score last written to the text; the mesh is rebuilt only when Score has moved away
	/// from it.
	/// </summary>
	private int lastUpdatedScore;

	private float timeSinceLastScoreUpdate;

	private Spawner spawner;

	private float invulTime;

	private Material carMeshMaterial;

	/// <summary>
	/// Cached id of the "_Range" shader property that Update switches between 0 and 1 to flicker
	/// the car.
	/// </summary>
	private int carMaterialRangeID;

	private bool flickState;

	private float flickTime = basicFlickTime;

	private GameObject carModel;

	private Text CoinCountMesh;

	private bool Exiting;

	/// <summary>
	/// Limits score achievement reports to one per second of game time: Update counts it down to 0
	/// and SetScore reports only at 0.
	/// </summary>
	private float timeToNextScoreAchievementUpdate;

	public int MaxDifficulty = 15;

	/// <summary>
	/// Changed by +1 or -1 per zone entered or left; score accrues only while it is above zero.
	/// </summary>
	public int PointZoneCount {
		get;
		set;
	}

	public bool IsDrifting {
		get;
		private set;
	}

	public float Score {
		get;
		private set;
	}

	public TextMesh TempScoreMesh {
		get;
		set;
	}

	public TextMesh TempDiffMesh {
		get;
		set;
	}

	public int Difficulty {
		get;
		private set;
	}

	public bool PlayerAlive {
		get;
		private set;
	}

	public bool StartScreenShowing {
		get;
		private set;
	}

	private void Awake() {
		isOrthoCamera = false;
		// Falls back first to DefaultCar, then to a scene object named "Car", when the menu's
		// choice is not found.
		GameObject carSelected = GameObject.Find (MenuManager.CarName);

		if (carSelected == null) {
			if (DefaultCar != null) {
				carSelected = DefaultCar;
			}
			else {
				carSelected = GameObject.Find ("Car");
			}
		}
		carSelected.SetActive (true);
		carSelected.SendMessage ("CarSelectedAsActive", SendMessageOptions.DontRequireReceiver);

		// Reparenting happens before "GameCars" is destroyed below, so if the selected car lived
		// in that container it is not destroyed with it.
		carSelected.transform.SetParent (Car);

		// Both "_tmp" wheels must exist on the chosen car, since Find results are used without a
		// null check.
		carSelected.transform.Find ("wheel_front_left_tmp").name = "wheel_front_left";
		carSelected.transform.Find ("wheel_front_right_tmp").name = "wheel_front_right";

		carSelected.transform.localPosition = Vector3.zero;

		carModel = carSelected;

		GameObject carContainer = GameObject.Find ("GameCars");
		if (carContainer != null) {
			UnityEngine.Object.Destroy (carContainer);
		} else {
			Debug.LogError ("Cannot destroy unused cars");
		}
		// The player Car's collider takes the selected model's center and size, so collisions
		// match the chosen car's shape.
		var clientBox = Car.GetComponent<BoxCollider> ();
		var carBox = carSelected.GetComponent< BoxCollider > ();

		clientBox.center = carBox.center;
		clientBox.size = carBox.size;


		// UpdateCoinCountText and coin pickups read CoinManager.Instance, so one is added here
		// when none is found by name.
		if (GameObject.Find ("CoinManager") == null) {
			gameObject.AddComponent<CoinManager>();
		}

		StartScreen.gameObject.SetActive (true);

		CoinCountMesh = CoinsCountText.GetComponent<Text> ();
		UpdateCoinCountText ();


		if (Application.platform != RuntimePlatform.WebGLPlayer) {
			Camera.main.GetComponent<UnityStandardAssets.ImageEffects.Antialiasing> ().enabled = true;
		}

		MaybeStartMusic ();

	}
	private void Start() {
		var tmpScore = GameObject.Find("TempScore");
		TempScoreMesh = tmpScore.GetComponent< TextMesh >();
		// Saved before anything changes characterSize so a level reset can restore it;
		// SmoothOutTextMesh alters fontSize and scale, not characterSize.
		textMeshBaseSize = TempScoreMesh.characterSize;

		SmoothOutTextMesh(TempScoreMesh);
		var scorePosTrans = carModel.transform.Find ("ScoreMeshPosition");
		if (scorePosTrans != null) {
			tmpScore.transform.position = scorePosTrans.position;
		}

		var tmpDiff = GameObject.Find("TempDiff");
		TempDiffMesh = tmpDiff.GetComponent< TextMesh >();

		MeshRenderer carMeshRenderer = carModel.GetComponent (typeof(MeshRenderer)) as MeshRenderer;
		carMeshMaterial = carMeshRenderer.material;

		carMaterialRangeID = Shader.PropertyToID("_Range");

		SmoothOutTextMesh(TempDiffMesh);

		scorePerSecondFinal = ScorePerSecond;
		PlayerAlive = true;

		StartScreenShowing = true;

		spawner = GetComponent< Spawner >();

		// Overwrites the rate set just above with ScorePerSecond + 1 and shows difficulty 1.
		SetDifficulty(1);

		InitializeLives();
	}

	private void Update() {
		if (IsDrifting && PointZoneCount > 0) {
			// Points scale with frame time, so at 11 points per second a 0.1 s frame adds 1.1.
			ChangeScore(scorePerSecondFinal * Time.deltaTime);
		}

		timeSinceLastScoreUpdate += Time.deltaTime;
		if (timeSinceLastScoreUpdate >= ScoreUpdateDelay) {
			timeSinceLastScoreUpdate = 0.0f;
			// Compares the stored integer with the float score, so any fractional gain triggers a
			// rebuild.
			if (lastUpdatedScore != Score) {
				lastUpdatedScore = (int)Score;
				UpdateScoreMesh();
			}
		}

		/* Invul handling*/
		if (invulTime > 0.0f) {
			// Clamped at zero so the equality test below reliably detects the end of
			// invulnerability.
			invulTime = Mathf.Max(0.0f, invulTime - Time.deltaTime);
			if (invulTime == 0.0f) {
				carMeshMaterial.SetFloat(carMaterialRangeID, 0.0f);
				// Resetting flickState makes every new invulnerable spell start from the same
				// phase.
				flickState = false;
			} else {
				// With the 0.2 s phase and a 2 s spell, the car toggles about ten times.
				flickTime -= Time.deltaTime;
				if (flickTime < 0.0f) {
					flickTime = basicFlickTime;
					flickState = !flickState;
				}
				carMeshMaterial.SetFloat(carMaterialRangeID, (flickState ? 1.0f : 0.0f));
			}
		}
		if (Input.GetKeyUp (KeyCode.Escape) || Input.GetKeyUp (KeyCode.Backspace)) {
			
			// The Android ad object gets the first chance to consume the back press; only if it
			// does not handle it does the game pause or exit.
			if (!(GPServices.GetInstance().mMobilecoreAndroid != null && GPServices.GetInstance().mMobilecoreAndroid.OnBackPressed())) {

				if (PauseMenu.activeSelf || DeathScreen.gameObject.activeSelf) {
					OnExitButtonPressed ();
					
				}else {
					PauseMenu.SetActive (true);
					MusicButton.gameObject.SetActive (true);
					// A time scale of 0 makes deltaTime 0, freezing scoring, invulnerability and
					// the achievement countdown while paused.
					Time.timeScale = 0;
				}
			}
		}

		timeToNextScoreAchievementUpdate = Math.Max (timeToNextScoreAchievementUpdate - Time.deltaTime, 0f);

	}

	/* Score / Points */
	public void SetDriftingState(bool drifting) {
		IsDrifting = drifting;
	}

	public void ChangeScore(float amount) {
		SetScore(Score + amount);
	}

	/// <summary>
	/// Order matters: difficulty and life grants are checked against the new score before the
	/// throttled achievement report.
	/// </summary>
	public void SetScore(float newScore) {
		Score = newScore;
			
		RecalculateDifficulty();

		CheckLifeAddPerScore ();

		if (timeToNextScoreAchievementUpdate == 0f) {
			
			GPServices.GetInstance().UpdateScoreAchievement ((int)Score);

			timeToNextScoreAchievementUpdate = 1f;
		}

	}
	public void CheckLifeAddPerScore() {

		// With ScoreToGetLife 500 and a score of 1200 this gives 2; if livesAdded is 0 only one
		// life is added now and the second on the next call.
		int nrOfLivesTobeAdded = (int)(Score / ScoreToGetLife);
		if (nrOfLivesTobeAdded > livesAdded) {
			livesAdded++;
			IncreaesLifeCount ();
		}
	}
	public void IncreasePointZone() {
		ChangeZonePoints(1);
	}

	public void DecreasePointZone() {
		ChangeZonePoints(-1);
	}

	private void RecalculateDifficulty() {
		// A score of 0 or 99 gives level 1 and 100 gives 2; only one step is taken per call, it
		// never lowers, and it stops at MaxDifficulty.
		int calculatedDiff = (int)((Score + DifficultyJumps) / DifficultyJumps);
		if (calculatedDiff > Difficulty && calculatedDiff <= MaxDifficulty) {
			IncreaseDifficulty(1);
		}
	}

	private void IncreaseDifficulty(int diff) {
		SetDifficulty(Difficulty + diff);
	}

	private void SetDifficulty(int newDiff) {
		Difficulty = newDiff;

		scorePerSecondFinal = ScorePerSecond + Difficulty;

		UpdateDifficultyMesh();

		// Goes to every script on this GameObject that has a DifficultyChanged method; without any
		// receiver Unity logs an error.
		SendMessage("DifficultyChanged", Difficulty);
	}

	/* UI */

	private void UpdateDifficultyMesh() {
		TempDiffMesh.text = Difficulty.ToString();
	}

	private void UpdateScoreMesh() {
		if (TempScoreMesh == null || TempScoreMesh.gameObject == null)
			return;

		// The size state only moves forward 0 to 1 to 2 until a level reset, so a score that skips a
		// band (say straight past 999) keeps the earlier size until it enters the next band.
		if (Score > 99 && Score <= 999 && textMeshSizeState == 0) {
			TempScoreMesh.characterSize = 0.75f;
			textMeshSizeState = 1;
		}else if (Score > 999 && Score <= 9999 && textMeshSizeState == 1) {
			TempScoreMesh.characterSize = 0.59f;
			textMeshSizeState = 2;
		}
		TempScoreMesh.text = ((int)Score).ToString();
	}

	private int textMeshSizeState = 0;
	private float textMeshBaseSize;
	/* /UI */

	/**
     * Fixes the shaky text meshes. Meshes can only be integer sized, but we
     * calculate a float position. By rounding the meshes font size (integer)
     * we get shaky meshes. This fixes may not work in all cases. Use with care.
     */
	private void SmoothOutTextMesh(TextMesh mesh) {
		// Worked example: orthographic size 5 gives 10 world units; over 1000 pixels scaleFactor
		// is 0.01, divisor 0.32, font 16 becomes 50, and scale is multiplied by 16 / 50 = 0.32,
		// keeping the on-screen size with a finer font.
		float orthographicSize = Camera.main.orthographicSize * 2;
		float scaleFactor = orthographicSize / Camera.main.pixelHeight;
		float e = 32;
		int oldSize = mesh.fontSize;
		mesh.fontSize = Mathf.RoundToInt(mesh.fontSize / (scaleFactor * e));
		float factor = (float)oldSize / mesh.fontSize;
		mesh.transform.localScale *= factor;
	}

	/* PointZoneHandling*/
	private void ChangeZonePoints(int change) {
		PointZoneCount += change;
	}

	/* Lives / game over */
	public void OnVehicleCrashed() {
		// Entering a death zone also lands here, so it costs one life rather than ending the run
		// outright.
		if (!PlayerAlive || invulTime > 0.0f)
			return;

		BumpAudioObject.Play();
		DecreaseLifeCount();
		if (lifeCount > 0) {
			MakePlayerInvul();
		} else {
			PlayerAlive = false;

			CarCrashedParticleEmiter.gameObject.SetActive(true);

			// WaitForSeconds uses scaled time, so the one-second delay stretches if the game is
			// paused.
			StartCoroutine(ShowDeathScreenDelayed(1.0f));
		}
	}
	public void SubmitPlayerHighScore(long highScore) {
		SA_Singleton < GooglePlayManager >.Instance.SubmitScoreById (GPServices.GetInstance ().DRIFT_POINTS_LEADERBOARD, highScore);
	}

	public void OnVehicleEnteredDeathZone() {
		OnVehicleCrashed();
	}

	private IEnumerator ShowDeathScreenDelayed(float delayTime) {
		yield return new WaitForSeconds(delayTime);
		// The stored best score is replaced and submitted only when this run's score beats it.
		int highScore = PlayerPrefs.GetInt ("PlayerTopScore", 0);

		if (highScore < Score) {
			highScore = (int)Score;
			PlayerPrefs.SetInt("PlayerTopScore",(int)Score);


			SubmitPlayerHighScore ((int)Score);
		}
		CoinManager.Instance.UpdateLeaderboardsForAndroid ();

		GPServices.GetInstance ().ReloadRanks();
		// The play count drives the analytics event, the crashes achievement and the
		// every-second-game ad below.
		int cnt = PlayerPrefs.GetInt ("PlayCount",0)  + 1 ;
		PlayerPrefs.SetInt("PlayCount",cnt);
	
		Analytics.CustomEvent("gameOver",new Dictionary<string,object>()
			{
				{ "driftPoints", (int) Score},
				{ "replays", cnt},
				{ "coins", CoinManager.Instance.CoinCount}                
			});

		DeathScreenBestScore.text = highScore.ToString();
		DeathScreenCurrentScore.text = ((int)Score).ToString();
		GPScore playerRank = GPServices.GetInstance ().GetCurrentPlayerGPScore ();
		if (playerRank == null || playerRank.Rank == -1)  {
			DeathScreenRank.text = "N/A";
		}else {
			DeathScreenRank.text = playerRank.Rank.ToString ();
		}
		DeathScreen.gameObject.SetActive(true);

		// On even play counts, half the time the interstitial is shown if ready; otherwise the
		// Unity ad is shown.
		if (cnt % 2 == 0) {
			if (UnityEngine.Random.Range (0, 2) == 1 && GPServices.GetInstance().mMobilecoreAndroid != null && GPServices.GetInstance().mMobilecoreAndroid.isInterstitialReady ()) {
				GPServices.GetInstance().mMobilecoreAndroid.ShowInterstitial ();
			} else {
				UnityEngine.Advertisements.Advertisement.Show ();
			}
		}
		MusicButton.gameObject.SetActive (true);

		GPServices.GetInstance().UpdateCrashesAchievement (cnt);

	}

	public void OnRestartButtonClicked() {
	}

	private void SetStaticBuildingsVisibility(bool state) {
		if (state == StaticBuildings.activeSelf)
			return;
		StaticBuildings.SetActive(state);
	}

	public void OnResetLevelButtonPressed() {
		/* Reset score */
		textMeshSizeState = 0;
		TempScoreMesh.characterSize = textMeshBaseSize;
		SetScore(0.0f);
		SetDifficulty(1);
		/* Reset spawner */
		spawner.LevelReset();

		/* Reset game over screen */
		DeathScreen.gameObject.SetActive(false);
		MusicButton.gameObject.SetActive (false);

		/* Reset player */
		PlayerAlive = true;
		// The skid trail helpers are switched off while the car jumps to the spawn point and
		// switched back on afterwards.
		SetSkidsState(false);
		/* stop showing particles */
		CarCrashedParticleEmiter.gameObject.SetActive(false);
		/* Reset player position */
		Car.position = CarSpawnPosition.position;
		Car.rotation = CarSpawnPosition.rotation;

		InitializeLives();
		SetSkidsState(true);
	}

	public void OnContinuePressed() {
		
		PauseMenu.SetActive (false);
		MusicButton.gameObject.SetActive (false);
		Time.timeScale = 1;
	}

	public void OnLeaderBoardsButtonPressed() {
		SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardsUI ();
	}

	public void OnAdButtonPressed() {
		// Once the Android ad object exists, falls back to the interstitial when no Unity ad is
		// ready, or at random half the time when an interstitial is ready.
		if (GPServices.GetInstance().mMobilecoreAndroid != null && (!UnityEngine.Advertisements.Advertisement.IsReady() || ((UnityEngine.Random.Range(0,2) == 1) && GPServices.GetInstance().mMobilecoreAndroid.isInterstitialReady()))) 
		{
			
			GPServices.GetInstance ().mMobilecoreAndroid.ShowInterstitial ();
		} else {
			UnityEngine.Advertisements.Advertisement.Show ();
		}
	}

	public void OnExitButtonPressed() {
		if (Exiting)
			return;

		// Time scale is global and would stay at 0 from the pause menu into the loaded scene, so
		// it is restored first.
		Time.timeScale = 1.0f;
		LoadingScreen.SetActive (true);
		// Set before loading so repeated back presses or clicks do not start a second load.
		Exiting = true;
		Application.LoadLevel(0);
	}

	public void DecreaseLifeCount() {
		// Animates before decrementing because the animation indexes Lives with the current count.
		AnimateLifeDecrease();
		lifeCount--;
	}

	public void IncreaesLifeCount() {
		if (lifeCount >= MaxLives)
			return;

		AnimateLifeIncrease();
		lifeCount++;
	}

	public void MakePlayerInvul() {
		flickTime = basicFlickTime;
		invulTime = InvulTimeAfterCrash;
	}

	public void AnimateLifeDecrease() {
		Transform child = Lives[lifeCount - 1];

		// The icon is only scaled to zero and stays active; InitializeLives later restores its
		// scale.
		iTween.ScaleTo(child.gameObject, Vector3.zero, 1f);
	}

	public void AnimateLifeIncrease() {
		Transform child = Lives[lifeCount];
		// Starts from zero scale and active so the tween grows the icon into view.
		child.localScale = Vector3.zero;
		child.gameObject.SetActive(true);

		iTween.ScaleTo(child.gameObject, Vector3.one, 1f);
	}

	public void InitializeLives() {
		livesAdded = 0;
		for(int i = 0; i < Lives.Length; i++) {
			/* This assumes, that the lives are initially in the scene. */
			Lives[i].gameObject.SetActive(i < TotalLives);
			Lives[i].localScale = Vector3.one;
		}
		lifeCount = TotalLives;
	}

	public void OnStartScreenPlayClicked() {
		StartScreen.gameObject.SetActive(false);
		StartScreenShowing = false;
	}

	public void OnCoinCollected() {
		CoinPickupAudio.Play();
		CoinManager.Instance.AddCoins(1);
		UpdateCoinCountText();

		carModel.SendMessage("CoinCollected", SendMessageOptions.DontRequireReceiver);
		GPServices.GetInstance().UpdateMoneyAchievement(CoinManager.Instance.CoinCount);
	}

	private void UpdateCoinCountText() {
		CoinCountMesh.text = CoinManager.Instance.CoinCount.ToString();
	}

	public void SwitchMusicClicked() {
		// Music defaults to on (1) when no preference has been saved.
		bool musicOn = 1 == PlayerPrefs.GetInt ("MusicOn", 1);
		musicOn = !musicOn;
		if (musicOn) {
			Music.Play ();
		} else {
			Music.Pause ();
		}

		PlayerPrefs.SetInt ("MusicOn",(musicOn ? 1 : 0));

		UpdateMusicSwitchButton ();
	}

	public void UpdateMusicSwitchButton() {
		Image img = MusicButton.GetComponent<Image>();
		bool musicOn = 1 == PlayerPrefs.GetInt ("MusicOn", 1);

		if (musicOn) {
			img.sprite = MusicOn;
		} else {
			img.sprite = MusicOff;
		}
	}

	public void MaybeStartMusic() {
		// Applies the saved preference at scene start and syncs the button sprite with it.
		bool musicOn = 1 == PlayerPrefs.GetInt ("MusicOn", 1);
		if (musicOn) {
			Music.Play ();
		} else {
			Music.Pause ();
		}
		UpdateMusicSwitchButton ();
	}

	public void SetSkidsState(bool state) {
		// Each skid trail helper is enabled or disabled as a whole.
		foreach (TrailRendererHelper trh in SkidMarks) {
			trh.enabled = state;
		}
	}
}
