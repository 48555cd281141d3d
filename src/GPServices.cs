/*
 * Keeps one persistent Google Play Games manager that connects, loads achievements and
 * leaderboards, and unlocks threshold achievements. Awake registers the instance and builds two
 * tables pairing achievement ids with minimum values. Start schedules the connection 1.5 s later.
 * On success, achievements and leaderboards are loaded. AchievementResult links each table entry
 * to its loaded achievement and sets the flag that every Update*Achievement method needs before it
 * does anything.
 */
using UnityEngine;
using System;
public class GPServices : MonoBehaviour {

	static GPServices instance ;



	public UnityAndroid.MobilecoreAndroid mMobilecoreAndroid { get; private set;}


	/// <summary>
	/// When no instance exists yet, this spawns the "GPManager" prefab from Resources and returns
	/// the GPServices component on it.
	/// </summary>
	public static GPServices GetInstance() {
		if (instance == null) {
			
			var  managerObject = (GameObject) GameObject.Instantiate(Resources.Load("GPManager"));
			instance = managerObject.GetComponent<GPServices>();
			
		}
		return instance;
	}


	void Awake() {
		instance = this;
		// Keeps this object, and with it the loaded achievement state, across scene loads.
		GameObject.DontDestroyOnLoad(this);
		// Thresholds ascend (100, 500, 1000, 10000), and each id is unlocked once the reported
		// score reaches its value.
		scoreAchievements =  new DKScoreAchievement[4];
		scoreAchievements [0] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQAA", Value = 100 };
		scoreAchievements [1] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQBA", Value = 500 };
		scoreAchievements [2] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQCA", Value = 1000 };
		scoreAchievements [3] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQBQ", Value = 10000 };

		moneyAchievements = new DKScoreAchievement[4];
		moneyAchievements [0] = new DKScoreAchievement {AchievementId="CgkI_byNrMwKEAIQCQ", Value=1};
		moneyAchievements [1] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQAg", Value = 20 };
		moneyAchievements [2] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQAw", Value = 100 };
		moneyAchievements [3] = new DKScoreAchievement { AchievementId = "CgkI_byNrMwKEAIQCg", Value = 1000 };
	}

	// Use this for initialization
	void Start () {
		Invoke ("DelayedConnect", 1.5f);
		mMobilecoreAndroid =
			new UnityAndroid.MobilecoreAndroid(
				"YOUR_MOBILECORE_DEV_HASH",0,gameObject,new string[] {"INTERSTITIAL"});
	}

	// Update is called once per frame
	void Update () {

	}

	void DelayedConnect () {
		 // The handler is attached before Connect so the result is received; DelayedConnect is
		 // only invoked once, so it is attached once.
		 GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		GooglePlayConnection.Instance.Connect ();
	}

	void ActionConnectionResultReceived(GooglePlayConnectionResult  result) {
		if (result.IsSuccess) {
			Debug.Log ("Connected!");
			GooglePlayManager.ActionAchievementsLoaded += OnAchivmentsLoaded;
			GooglePlayManager.Instance.LoadAchievements();

			GooglePlayManager.ActionAchievementUpdated += OnAchievementsUpdated;
			GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderBoardsLoaded;
			GooglePlayManager.Instance.LoadLeaderBoards();
		} else {
			Debug.Log ("Connection failed with code: "+result.code.ToString());
		}
	}
	

	void OnLeaderBoardsLoaded(GooglePlayResult result) {
		// Unsubscribes itself, so leaderboard loads started later by ReloadRanks are not handled
		// here.
		GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;			
		if(result.isSuccess) {
			
			// A successful load only checks that the drift-points leaderboard exists and stores
			// nothing; GetCurrentPlayerGPScore reads it later.
			if(GooglePlayManager.Instance.GetLeaderBoard(DRIFT_POINTS_LEADERBOARD) == null) {
				Debug.Log("Leader boards loaded " + DRIFT_POINTS_LEADERBOARD + " not found in leader boards list");
				return ;
			} 
		} else {
			AndroidMessage.Create("Leader-Boards Loaded error: ", result.message);
		}
	}
	void OnAchivmentsLoaded(GooglePlayResult result) {
		GooglePlayManager.ActionAchievementsLoaded -= OnAchivmentsLoaded;
		AchievementResult(result);
	}
	void OnAchievementsUpdated(GooglePlayResult result) {
	}
	void AchievementResult(GooglePlayResult result) {
		if(result.isSuccess) {
			// Every loaded achievement is compared with all eight table entries; an entry whose id
			// never matches keeps a null Achievement.
			foreach(GPAchievement ach in GooglePlayManager.Instance.Achievements) {
				for (int i=0; i<scoreAchievements.Length; i++) {
					if(scoreAchievements[i].AchievementId.Equals( ach.Id))
					{
						scoreAchievements[i].Achievement=ach;
					}
				
				}
				for (int i=0; i<moneyAchievements.Length; i++) {
					if(moneyAchievements[i].AchievementId.Equals( ach.Id))
					{
						moneyAchievements[i].Achievement=ach;
					}
				}

			}
			// Set even when some entries found no match, which the update methods handle through
			// their catch blocks.
			achievementsLoadedAtleastOnce=true;
			
			Debug.Log("Total Achievements:" + GooglePlayManager.Instance.Achievements.Count);
		
		} else {
			Debug.Log ("Achievements Loaded error: " + result.message);
		}
	}

	/// <summary>
	/// Returns the player's all-time global score on the drift-points leaderboard, or null when
	/// that leaderboard is not loaded.
	/// </summary>
	public GPScore GetCurrentPlayerGPScore(){
		GPLeaderBoard leaderBoard=GooglePlayManager.Instance.GetLeaderBoard(DRIFT_POINTS_LEADERBOARD);
		if (leaderBoard!=null) {
			return leaderBoard.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME,GPCollectionType.GLOBAL);
		}
		return null;
	}

	/// <summary>
	/// With score 600, the 100 and 500 entries are unlocked and the 1000 and 10000 entries are left
	/// alone.
	/// </summary>
	public void UpdateScoreAchievement(int score) {
		if (!achievementsLoadedAtleastOnce) {
			return;
		}
		for (int i=0; i<scoreAchievements.Length; i++) {
			DKScoreAchievement scoreAchievement=scoreAchievements[i];
			try{
				
			// Entries already unlocked this game are skipped before State is read; a null
			// Achievement throws here, and the catch logs the id and continues with the next
			// entry.
			if (!scoreAchievement.UnlockedInThisGame &&
				scoreAchievement.Achievement.State!=GPAchievementState.STATE_UNLOCKED &&
				scoreAchievement.Value <= score) {
				
					Debug.Log(scoreAchievement.Achievement.Name);
					GooglePlayManager.Instance.UnlockAchievementById(scoreAchievement.AchievementId);
					scoreAchievement.UnlockedInThisGame=true;
			
				}
			}
			catch(Exception){
				Debug.Log("UpdateScoreAchievemenet: "+scoreAchievement.AchievementId);

			}
		
		}
		}

	/// <summary>
	/// Works like UpdateScoreAchievement on the money table; money 20 unlocks the 1 and 20 entries.
	/// </summary>
	public void UpdateMoneyAchievement(int money) {
		if (!achievementsLoadedAtleastOnce) {
			return;
		}
		for (int i=0; i<moneyAchievements.Length; i++) {
			DKScoreAchievement scoreAchievement=moneyAchievements[i];
			try{
			if (!scoreAchievement.UnlockedInThisGame&& 
				scoreAchievement.Achievement.State!=GPAchievementState.STATE_UNLOCKED &&
				scoreAchievement.Value<=money) {
		
						Debug.Log(scoreAchievement.Achievement.Name);
						GooglePlayManager.Instance.UnlockAchievementById(scoreAchievement.AchievementId);
						scoreAchievement.UnlockedInThisGame=true;
						
				}
			}
			catch(Exception){
				Debug.Log("UpdateMoneyAchiev: "+scoreAchievement.AchievementId);
				
			}
			}
		}

	public void UpdateCrashesAchievement(int crashCount) {
		if (!achievementsLoadedAtleastOnce) {
			return;
		}
		// Any call after loading unlocks this achievement when it is found and still locked.
		GPAchievement ach = GooglePlayManager.Instance.GetAchievement(FIRST_CRASH_ACHIEVEMENT);
		if (ach!= null && ach.State!=GPAchievementState.STATE_UNLOCKED) {
			GooglePlayManager.Instance.UnlockAchievementById(FIRST_CRASH_ACHIEVEMENT);
		}
	}

	public void ReloadRanks() {
		GooglePlayManager.Instance.LoadLeaderBoards();
	}





	//keep global id of our achievements to check status later
	public class DKScoreAchievement {
		public int Value { get; set; }
		public string AchievementId { get; set; }
		/// <summary>
		/// Filled by AchievementResult; stays null until an id matches.
		/// </summary>
		public GPAchievement Achievement { get; set;}
		/// <summary>
		/// Stops repeat unlock requests; nothing in this class clears it.
		/// </summary>
		public bool UnlockedInThisGame { get; set; }
	}
	
	DKScoreAchievement[] scoreAchievements;
	DKScoreAchievement[] moneyAchievements;
	bool achievementsLoadedAtleastOnce;
	public string DRIFT_POINTS_LEADERBOARD="CgkI_byNrMwKEAIQBg";

	string FIRST_CRASH_ACHIEVEMENT="CgkI_byNrMwKEAIQAQ";

}
