using UnityEngine;

/// <summary>
/// Keeps the player's coin total, saved in PlayerPrefs.
/// </summary>
public class CoinManager : MonoBehaviour {

	public static CoinManager Instance;

	public int CoinCount {
		get;
		private set;
	}

	void Awake() {
		Instance = this;
		CoinCount = PlayerPrefs.GetInt("Coins", 0);
	}

	public void AddCoins(int count) {
		CoinCount += count;
		PlayerPrefs.SetInt("Coins", CoinCount);
	}

	// Play Games holds no coin leaderboard of ours; the total goes to the money achievements.
	public void UpdateLeaderboardsForAndroid() {
		GPServices.GetInstance().UpdateMoneyAchievement(CoinCount);
	}
}
