// Stand-in for the Play Games plug-in, a sign-in service that is not rebuilt. Connect signs the player in;
// the achievements are those the host declares; scores are kept per leaderboard id.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SA_Singleton<T> where T : class, new() {
	static T instance;
	public static T Instance => instance ??= new T();
}

public enum GPAchievementState { STATE_UNLOCKED, STATE_REVEALED, STATE_HIDDEN }
public enum GPBoardTimeSpan { ALL_TIME }
public enum GPCollectionType { GLOBAL }

public class GooglePlayResult {
	public bool isSuccess = true;
	public string message = "";
}

public class GooglePlayConnectionResult {
	public bool IsSuccess = true;
	public int code;
}

public class GPAchievement {
	public string Id, Name;
	public GPAchievementState State;

	public GPAchievement(string id, string name, GPAchievementState state) {
		Id = id;
		Name = name;
		State = state;
	}
}

public class GPScore {
	public int Rank;
}

public class GPLeaderBoard {
	internal List<long> scores = new List<long>();

	// The player's best, ranked among the scores held.
	public GPScore GetCurrentPlayerScore(GPBoardTimeSpan span, GPCollectionType collection) => new GPScore { Rank = 1 + scores.Count(s => s > scores.Max()) };
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection> {
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	internal static void Reset() => ActionConnectionResultReceived = null;

	/// <summary>
	/// Signs in at once and always reports success, raising the event inside this call; the plug-in
	/// reports later, once the service answers.
	/// </summary>
	public void Connect() {
		Debug.Log("Play Games: signed in");
		ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult());
	}
}

public class GooglePlayManager : SA_Singleton<GooglePlayManager> {
	public static event Action<GooglePlayResult> ActionAchievementsLoaded, ActionAchievementUpdated, ActionLeaderboardsLoaded;
	public List<GPAchievement> Achievements = new List<GPAchievement>();
	Dictionary<string, GPLeaderBoard> boards = new Dictionary<string, GPLeaderBoard>();

	// For the host: a fresh service holding these achievements, as the Play Console would, and no scores.
	public static void Declare(params GPAchievement[] achievements) {
		ActionAchievementsLoaded = ActionAchievementUpdated = ActionLeaderboardsLoaded = null;
		GooglePlayConnection.Reset();
		Instance.Achievements = achievements.ToList();
		Instance.boards.Clear();
	}

	public void LoadAchievements() => ActionAchievementsLoaded?.Invoke(new GooglePlayResult());
	public void LoadLeaderBoards() => ActionLeaderboardsLoaded?.Invoke(new GooglePlayResult());
	public GPAchievement GetAchievement(string id) => Achievements.Find(a => a.Id == id);
	public GPLeaderBoard GetLeaderBoard(string id) => boards.GetValueOrDefault(id);
	/// <summary>
	/// Only logs here; the plug-in opens the leaderboard screen.
	/// </summary>
	public void ShowLeaderBoardsUI() => Debug.Log("Play Games: leaderboards shown");

	public void UnlockAchievementById(string id) {
		Debug.Log("Play Games: unlock " + id);
		GetAchievement(id).State = GPAchievementState.STATE_UNLOCKED;
		ActionAchievementUpdated?.Invoke(new GooglePlayResult());
	}

	public void SubmitScoreById(string id, long score) {
		Debug.Log("Play Games: score " + score + " to " + id);
		if (!boards.ContainsKey(id))
			boards[id] = new GPLeaderBoard();
		boards[id].scores.Add(score);
	}
}

public class AndroidMessage {
	public static void Create(string title, string message) => Debug.Log(title + message);
}
