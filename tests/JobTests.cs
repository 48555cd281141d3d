// One test a job of shared/JOBS.md, the game started as example/ starts it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts its own game with Start, but the tests share global state: the game manager
/// reached through Game, PlayerPrefs, the redirected Console and the stub's static Random. That is
/// why the assembly attribute above turns off parallel runs, which would mix their output and saved
/// values.
/// </summary>
public class JobTests {
	/// <summary>
	/// A null car is passed on to Game.Start unchanged. Tests that use no name get the game's
	/// default car, and DefaultCarTurnsEdgeDetectionOn checks what that default car does.
	/// </summary>
	internal static GameManager Start(string car = null) {
		Game.Start(car);
		return Game.Manager;
	}

	internal static string Printed(Action act) {
		// Collects all that act writes to Console. The finally puts the old writer back even if
		// act throws, so later tests do not keep writing into this StringWriter.
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try {
			act();
		} finally {
			Console.SetOut(console);
		}
		return output.ToString();
	}

	// The physics' report of the car hitting the named object.
	internal static void Hit(GameManager gm, string obstacle) => gm.Car.SendMessage("OnCollisionEnter", new Collision(GameObject.Find(obstacle).GetComponent<BoxCollider>()));

	/// <summary>
	/// Positions that went through float arithmetic are matched within a hundredth of a unit
	/// instead of exactly. This is used to match road pieces, spawn points and building spots.
	/// </summary>
	internal static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;

	// Three crashes, each after the invulnerable time; the last is followed by the death screen.
	internal static void Die() {
		// Three crashes end the game only if the game has its starting three lives, as checked in
		// SceneStartTakesThePickedCar. A test that has earned extra lives before calling this
		// would still be alive afterwards.
		for (int i = 0; i < 3; i++) {
			Game.Do("crash");
			Game.Do("wait 1.1");
		}
	}

	// A fresh road of straights only.
	internal static GameManager StraightRoad() {
		GameManager gm = Start();
		// RuleTests and DifficultyRisesWithScoreAndReachesTheSpawner show that a chance of -100
		// lays no turns. The restart lays the road again so that pieces laid at Start with the old
		// chance are replaced.
		gm.GetComponent<Spawner>().TurnChance = -100;
		Game.Do("restart");
		return gm;
	}

	[Fact]
	public void SceneStartTakesThePickedCar() {
		GameManager gm = Start("Ambulance");
		Transform car = Game.PickedCar(gm);
		Assert.Equal("Ambulance", car.name);
		Assert.NotNull(car.Find("wheel_front_left"));
		// The collider size is fixed at 2 by 1 by 4 whatever the picked car's model is.
		Assert.Equal(new Vector3(2, 1, 4), gm.Car.GetComponent<BoxCollider>().size);
		// Neither the car group nor any other car is left in the scene once the picked car is in
		// place.
		Assert.Null(GameObject.Find("GameCars"));
		Assert.Null(GameObject.Find("PoliceCar"));
		Assert.NotNull(CoinManager.Instance);
		Assert.True(gm.StartScreen.gameObject.activeSelf);
		Assert.Equal("0", gm.CoinsCountText.GetComponent<UnityEngine.UI.Text>().text);
		Assert.True(Camera.main.GetComponent<Antialiasing>().enabled);
		Assert.True(gm.Music.isPlaying);
		Assert.Equal("1", gm.TempDiffMesh.text);
		Assert.Equal(3, Game.Lives(gm));
	}

	[Fact]
	public void PlayHidesTheStartScreen() {
		GameManager gm = Start();
		Game.Do("play");
		Assert.False(gm.StartScreen.gameObject.activeSelf);
	}

	[Fact]
	public void DriftingInAZoneScores() {
		GameManager gm = Start();
		// Two seconds of drift give about 22 points. The range of 21 to 23 allows for frame
		// timing, and the text is only compared after a wait of a second.
		Game.Do("drift 2");
		Assert.InRange(gm.Score, 21, 23);
		Game.Do("wait 1");
		Assert.Equal(((int)gm.Score).ToString(), gm.TempScoreMesh.text);
		// After the longer eight-second drift, the score text is drawn at character size 0.75.
		Game.Do("drift 8");
		Game.Do("wait 1");
		Assert.Equal(0.75f, gm.TempScoreMesh.characterSize);
	}

	[Fact]
	public void DifficultyRisesWithScoreAndReachesTheSpawner() {
		GameManager gm = Start();
		Spawner spawner = gm.GetComponent<Spawner>();
		// Starting at -100 and adding 100 per level keeps turns off until the difficulty has
		// risen. With jumps of 10, a one-second drift of about 11 points reaches level 2.
		spawner.TurnChance = -100;
		spawner.TurnChancePerDifficulty = 100;
		gm.DifficultyJumps = 10;
		Game.Do("restart");
		Game.Do("drift 1");
		Assert.Equal(2, gm.Difficulty);
		Assert.Equal("2", gm.TempDiffMesh.text);
		// The road laid before the rise holds no turns; only driving on lays pieces under the new
		// chance.
		Assert.Empty(Game.Laid("Turns"));
		Game.Do("drive");
		Assert.NotEmpty(Game.Laid("Turns"));
	}

	[Fact]
	public void ScoreEarnsALifeWhoseIconGrows() {
		GameManager gm = Start();
		// At 20 points per life, a two-second drift of about 22 earns a fourth life. Right after
		// the drift its icon at index 3 is only partly grown, and a second later it counts as a
		// life.
		gm.ScoreToGetLife = 20;
		Game.Do("drift 2");
		Assert.InRange(gm.Lives[3].localScale.x, 0.01f, 0.99f);
		Game.Do("wait 1");
		Assert.Equal(4, Game.Lives(gm));
	}

	[Fact]
	public void CoinIsCountedAndSaved() {
		GameManager gm = Start();
		Game.Do("coin");
		Game.Do("wait 2");
		// Only the second pickup's output is captured, and the unlock line must be in it.
		string log = Printed(() => Game.Do("coin"));
		Assert.True(gm.CoinPickupAudio.isPlaying);
		Assert.Equal(2, PlayerPrefs.GetInt("Coins", 0));
		Assert.Equal("2", gm.CoinsCountText.GetComponent<UnityEngine.UI.Text>().text);
		Assert.Contains("unlock CgkI_byNrMwKEAIQCQ", log);
	}

	[Theory]
	[InlineData("Ambulance")]
	[InlineData("PoliceCar")]
	public void CoinSetsOffLightsAndSiren(string name) {
		GameManager gm = Start(name);
		Transform car = Game.PickedCar(gm);
		((dynamic)car.gameObject.GetComponent(name == "Ambulance" ? typeof(AmbulanceCar) : typeof(CopCar))).CrazedChance = 100;
		AudioSource siren = car.GetComponent<AudioSource>();
		GameObject light1 = car.Find("Light1").gameObject, light2 = car.Find("Light2").gameObject;
		Game.Do("coin");
		// Light1 comes on at once; 0.2 s later Light2 has taken over and Light1 is off.
		Assert.True(light1.activeSelf && siren.isPlaying);
		Game.Do("wait 0.2");
		Assert.True(light2.activeSelf && !light1.activeSelf);
		// A second coin is picked up while the effect runs. The siren still plays 4 s later, and 2
		// s after that the siren and both lights are off.
		Game.Do("coin");
		Game.Do("wait 4");
		Assert.True(siren.isPlaying);
		Game.Do("wait 2");
		Assert.False(siren.isPlaying || light1.activeSelf || light2.activeSelf);
	}

	[Fact]
	public void FireTruckLadderFollowsAndSpins() {
		GameManager gm = Start("FireTruck");
		FireTruckScript truck = Game.PickedCar(gm).GetComponent<FireTruckScript>();
		Transform ladder = GameObject.Find("Ladder(Clone)").transform;
		// After one frame the ladder sits exactly on the truck's spawn point, wherever the car has
		// been moved.
		gm.Car.position = new Vector3(5, 0, 5);
		Game.Run(Game.FrameTime);
		Assert.Equal(truck.LadderSpawnPoint.position, ladder.position);
		// The ladder eases to the truck's heading, then spins on from there.
		gm.Car.rotation = Quaternion.Euler(0, 90, 0);
		Game.Do("wait 3");
		truck.CrazedChance = 100;
		Game.Do("coin");
		// Three frames of spin move the ladder 72 degrees one way or the other from 90, giving 162
		// or 18. The test therefore accepts either direction.
		Game.Run(3 * Game.FrameTime);
		float heading = ladder.rotation.eulerAngles.y;
		Assert.True(Math.Abs(heading - 162) < 0.1f || Math.Abs(heading - 18) < 0.1f, heading.ToString());
		Assert.True(truck.SirenSource.isPlaying && (truck.Light1.activeSelf || truck.Light2.activeSelf));
		Game.Do("wait 6");
		Assert.False(truck.SirenSource.isPlaying);
		// Once the effect has ended, the ladder settles back near the truck's 90-degree heading.
		Assert.InRange(ladder.rotation.eulerAngles.y, 89, 91);
	}

	[Fact]
	public void DefaultCarTurnsEdgeDetectionOn() {
		Start();
		Assert.True(Camera.main.GetComponent<EdgeDetection>().enabled);
	}

	[Fact]
	public void CrashCostsALifeThenTheCarFlickers() {
		GameManager gm = Start();
		Material material = Game.PickedCar(gm).GetComponent<MeshRenderer>().material;
		// The shader property id is looked up once and then read every frame.
		int range = Shader.PropertyToID("_Range");
		// The hit is with a building, not the ground, so it costs a life, taking the count from 3
		// to 2.
		Hit(gm, "StaticBuilding");
		Assert.True(gm.BumpAudioObject.isPlaying);
		var seen = Enumerable.Range(0, 15).Select(i => {
			Game.Run(Game.FrameTime);
			return material.GetFloat(range);
		}).ToList();
		// Seeing both 1 and 0 in the fifteen frames shows that _Range flickers instead of being
		// set once. Two seconds later it rests at 0.
		Assert.Contains(1f, seen);
		Assert.Contains(0f, seen);
		Game.Do("wait 2");
		Assert.Equal(0f, material.GetFloat(range));
		Assert.Equal(2, Game.Lives(gm));
	}

	[Fact]
	public void LastLifeEndsTheGame() {
		GameManager gm = Start();
		// The two-second drift gives a nonzero score. The death screen, the saved top score and
		// the submitted score must all show this same whole number.
		Game.Do("drift 2");
		Game.Do("wait 2");
		string log = Printed(Die), score = ((int)gm.Score).ToString();
		Assert.True(gm.CarCrashedParticleEmiter.gameObject.activeSelf);
		Assert.True(gm.DeathScreen.gameObject.activeSelf && gm.MusicButton.gameObject.activeSelf);
		Assert.Equal(score, gm.DeathScreenCurrentScore.text);
		Assert.Equal(score, gm.DeathScreenBestScore.text);
		Assert.Equal("1", gm.DeathScreenRank.text);
		Assert.Equal(score, PlayerPrefs.GetInt("PlayerTopScore", 0).ToString());
		Assert.Equal(1, PlayerPrefs.GetInt("PlayCount", 0));
		Assert.Contains("score " + score + " to CgkI_byNrMwKEAIQBg", log);
		Assert.Contains("Analytics: gameOver driftPoints=" + score + ", replays=1", log);
		Assert.Contains("unlock CgkI_byNrMwKEAIQAQ", log);
		// A returning player's second game over makes GPServices, with no ad object yet; the random pick is 1.
		gm = Start();
		PlayerPrefs.SetInt("PlayCount", 1);
		// Seeding the stub's System.Random makes each run of this test get the same Random.Range
		// results.
		UnityEngine.Random.InitState(2);
		Assert.Contains("Unity Ads: ad shown", Printed(Die));
		Assert.True(gm.MusicButton.gameObject.activeSelf);
	}

	[Fact]
	public void RestartBringsTheGameBack() {
		GameManager gm = Start();
		Game.Do("drift 2");
		Game.Do("drive");
		Die();
		// The trail is taken from the run that has just ended, before the restart.
		TrailRenderer skid = gm.SkidMarks[0].GetComponent<TrailRenderer>();
		Game.Do("restart");
		Assert.Equal(0f, gm.Score);
		Assert.Equal(1, gm.Difficulty);
		Assert.False(gm.DeathScreen.gameObject.activeSelf || gm.CarCrashedParticleEmiter.gameObject.activeSelf);
		Assert.Equal(gm.CarSpawnPosition.position, gm.Car.position);
		// Every point of the skid trail sits at the spawn position, so no trail is left over from
		// the last run.
		Assert.All(skid.points, p => Assert.Equal(gm.Car.position, p));
		Assert.True(skid.emitting);
		Assert.Equal(3, Game.Lives(gm));
		// A road piece is laid again at the spawn point.
		Assert.Contains(Game.Road(), p => Near(p.position, gm.CarSpawnPosition.position));
	}

	[Fact]
	public void BackKeyPausesAndContinueResumes() {
		GameManager gm = Start();
		Game.Do("back");
		Assert.True(gm.PauseMenu.activeSelf);
		// A time scale of 0 is how the pause shows; continuing sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Game.Do("continue");
		Assert.False(gm.PauseMenu.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ExitLoadsTheMenuOnce() {
		GameManager gm = Start();
		Game.Do("back");
		gm.OnExitButtonPressed();
		// Exiting from the pause sets the time scale back from 0 to 1.
		Assert.Equal(1f, Time.timeScale);
		Assert.True(gm.LoadingScreen.activeSelf);
		GameObject turntable = GameObject.Find("Turntable");
		gm.OnExitButtonPressed();
		// The second press finds the same Turntable object, so the menu is not loaded a second
		// time.
		Assert.Same(turntable, GameObject.Find("Turntable"));
		Assert.Null(Game.Manager);
	}

	[Fact]
	public void MusicSwitchIsSavedAndKept() {
		GameManager gm = Start();
		Game.Do("music");
		Assert.False(gm.Music.isPlaying);
		Assert.Equal(0, PlayerPrefs.GetInt("MusicOn", 1));
		Assert.Same(gm.MusicOff, gm.MusicButton.sprite);
		// Game.Play(null) starts a new game; the music stays off because the choice was saved
		// under MusicOn.
		Game.Play(null);
		Assert.False(Game.Manager.Music.isPlaying);
	}

	[Fact]
	public void LeaderboardsButtonShowsThem() {
		Start();
		Assert.Contains("Play Games: leaderboards shown", Printed(() => Game.Do("leaderboards")));
	}

	[Fact]
	public void AdButtonFallsBackToTheInterstitial() {
		Start();
		Game.Do("coin");
		Assert.Contains("Mobilecore: interstitial shown", Printed(() => Game.Do("ad")));
	}

	[Fact]
	public void PlayGamesConnectsAndUnlocksScoreAchievementsOnce() {
		GameManager gm = Start();
		// The one-second drift creates the manager object, and the connection is logged within the
		// next 1.6 s.
		Game.Do("drift 1");
		Assert.NotNull(GameObject.Find("GPManager(Clone)"));
		Assert.Contains("Connected!", Printed(() => Game.Do("wait 1.6")));
		string log = Printed(() => Game.Do("drift 10"));
		// The ten-second drift passes the achievement's score, yet the unlock line must appear
		// exactly once in its log.
		Assert.Equal(1, log.Split("unlock CgkI_byNrMwKEAIQAA").Length - 1);
		Assert.Equal(GPAchievementState.STATE_UNLOCKED, GooglePlayManager.Instance.GetAchievement("CgkI_byNrMwKEAIQAA").State);
		// The player's score is null until a high score is submitted; after that the rank is 1.
		Assert.Null(GPServices.GetInstance().GetCurrentPlayerGPScore());
		gm.SubmitPlayerHighScore(50);
		Assert.Equal(1, GPServices.GetInstance().GetCurrentPlayerGPScore().Rank);
	}

	[Fact]
	public void RoadIsLaidAheadOfTheCarWithBuildingsBesideIt() {
		GameManager gm = Start();
		var road = Game.Road().ToList();
		// At Start, 6 pieces are laid. Each piece except the one at the car's spawn stands on
		// another piece's NextPieceSpawnPoint, so the pieces form one chain.
		Assert.Equal(6, road.Count);
		Assert.All(road.Where(p => !Near(p.position, gm.CarSpawnPosition.position)), p => Assert.Contains(road, q => Near(q.Find("NextPieceSpawnPoint").position, p.position)));
		var buildings = Game.Laid("Buildings").ToList();
		Assert.NotEmpty(buildings);
		// Every laid building stands on a BuildingSpot of some laid road piece.
		Assert.All(buildings, b => Assert.Contains(road, p => p.GetComponent<BuildingSpawner>().BuildingSpots.Any(s => Near(s.position, b.position))));
		gm = StraightRoad();
		Game.Do("drive");
		Game.Do("drive");
		road = Game.Laid("Straights").ToList();
		// On the straight-only road, two drives leave 8 straights, and none of them is at the
		// spawn point any more.
		Assert.Equal(8, road.Count);
		Assert.DoesNotContain(road, p => Near(p.position, gm.CarSpawnPosition.position));
	}

	[Fact]
	public void PoolsAreFilledAtSceneStart() {
		Start();
		Assert.Equal(25, GameObject.Find("Turns").transform.childCount);
		Assert.Equal(25, GameObject.Find("Straights").transform.childCount);
		// The building pool is only required to hold at least 25.
		Assert.True(GameObject.Find("Buildings").transform.childCount >= 25);
	}

	[Fact]
	public void ShowroomTurntableTurns() {
		Start();
		Game.Do("exit");
		// Just under one second of frames turns the turntable to about 150 degrees.
		Game.Run(1 - Game.FrameTime);
		Assert.InRange(GameObject.Find("Turntable").transform.rotation.eulerAngles.y, 149, 151);
	}

	[Fact]
	public void MenuCarDataReachesTheGame() {
		CarManager data = Game.PickedCar(Start("PoliceCar")).GetComponent<CarManager>();
		// The menu's entry for this car has id 2 and price 500.
		Assert.Equal(("PoliceCar", 2, 500), (data.Name, data.Id, data.Price));
	}

	[Fact]
	public void GuiManagerShowsAndHidesTheDeathScreen() {
		GameManager gm = Start();
		GUIManager gui = gm.GetComponent<GUIManager>();
		gui.ShowDeathScreen();
		Assert.True(gm.DeathScreen.gameObject.activeSelf);
		gui.HideDeathScreen();
		Assert.False(gm.DeathScreen.gameObject.activeSelf);
	}
}
