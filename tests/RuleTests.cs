// The rules that the jobs rest on, where a fault would show.
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
	[Fact]
	public void CrashesCostLivesOnlyOffTheGroundAndOutsideTheInvulnerableTime() {
		GameManager gm = JobTests.Start();
		// The ground hit costs nothing and the first crash costs a life. The second crash comes
		// inside the invulnerable time and costs none, leaving 2.
		JobTests.Hit(gm, "Ground");
		Game.Do("crash");
		Game.Do("crash");
		Assert.Equal(2, Game.Lives(gm));
		Game.Do("wait 1.1");
		// This crash comes after 1.1 s, outside the invulnerable time, so it costs a life and
		// leaves 1.
		Game.Do("crash");
		Assert.Equal(1, Game.Lives(gm));
	}

	[Fact]
	public void ScoreGrowsOnlyWhileDriftingInAZone() {
		GameManager gm = JobTests.Start();
		// A second of drifting outside a zone, then a second in a zone without drifting, both
		// leave the score at 0.
		gm.SetDriftingState(true);
		Game.Do("wait 1");
		gm.SetDriftingState(false);
		gm.IncreasePointZone();
		Game.Do("wait 1");
		Assert.Equal(0f, gm.Score);
	}

	[Fact]
	public void LivesAndDifficultyStopAtTheirMaximum() {
		GameManager gm = JobTests.Start();
		gm.MaxLives = 3;
		// At 5 points per life and per level, a two-second drift of about 22 points would pass
		// four steps of each. Even so, lives stay at 3 and difficulty at 2.
		gm.ScoreToGetLife = 5;
		gm.MaxDifficulty = 2;
		gm.DifficultyJumps = 5;
		Game.Do("drift 2");
		Assert.Equal(3, Game.Lives(gm));
		Assert.Equal(2, gm.Difficulty);
	}

	[Fact]
	public void AdsFollowEverySecondGameOver() {
		GameManager gm = JobTests.Start();
		Assert.DoesNotContain("ad shown", JobTests.Printed(JobTests.Die));
		Game.Do("restart");
		// The first game over shows no ad; after a restart, the second one does.
		Assert.Contains("Unity Ads: ad shown", JobTests.Printed(JobTests.Die));
	}

	[Fact]
	public void BestScoreIsKeptOnlyWhenBeaten() {
		GameManager gm = JobTests.Start();
		// A one-second drift cannot beat the saved best of 1000. The best is therefore kept, no
		// score is submitted, and the rank reads N/A.
		PlayerPrefs.SetInt("PlayerTopScore", 1000);
		Game.Do("drift 1");
		Assert.DoesNotContain("Play Games: score", JobTests.Printed(JobTests.Die));
		Assert.Equal("1000", gm.DeathScreenBestScore.text);
		Assert.Equal("N/A", gm.DeathScreenRank.text);
	}

	[Fact]
	public void BackKeyOnThePauseMenuOrDeathScreenExits() {
		JobTests.Start();
		// The first back opens the pause menu and the second exits. On the death screen a single
		// back is enough to exit.
		Game.Do("back");
		Game.Do("back");
		Assert.Null(Game.Manager);
		JobTests.Start();
		JobTests.Die();
		Game.Do("back");
		Assert.Null(Game.Manager);
	}

	[Fact]
	public void BuildingsGoOnFreeSpotsOnly() {
		JobTests.StraightRoad();
		Transform piece = Game.Laid("Straights").First();
		int count = Game.Laid("Buildings").Count();
		// Calling OnSpawn again on a piece whose spots are all filled adds no building.
		piece.SendMessage("OnSpawn");
		Assert.Equal(count, Game.Laid("Buildings").Count());
		Transform spot = piece.GetComponent<BuildingSpawner>().BuildingSpots[0];
		Game.Laid("Buildings").First(b => JobTests.Near(b.position, spot.position)).gameObject.SetActive(false);
		// Once the building on the first spot has been hidden, OnSpawn puts one back there, and
		// the count is the same as before.
		piece.SendMessage("OnSpawn");
		Assert.Equal(count, Game.Laid("Buildings").Count());
		Assert.Contains(Game.Laid("Buildings"), b => JobTests.Near(b.position, spot.position));
	}
}
