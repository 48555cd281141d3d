// The host's part, in place of the engine's scenes and input: builds the menu (level 0) and the game
// scene (level 1) from blank placeholders, starts the game as the engine would and drives it with the
// player's actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Holds no state of its own: every query goes back to the live scene through GameObject.Find, so
/// its results change as frames run and levels load.
/// </summary>
public static class Game {
	/// <summary>
	/// Each simulated frame advances 1/30 s of game time, times Time.timeScale, so Run(1) is 30
	/// frames.
	/// </summary>
	public const float FrameTime = 1 / 30f;
	/// <summary>
	/// Piece joins both into the spawner mask 1 &lt;&lt; 8 | 1 &lt;&lt; 9, which is 768; the ground
	/// stays on layer 0 and is left out of it.
	/// </summary>
	public const int RoadLayer = 8, BuildingLayer = 9;
	/// <summary>
	/// Printed when Do gets an unknown word, so each entry must match a case in Do; S stands for a
	/// number of seconds.
	/// </summary>
	public const string Actions = "play, drift S, wait S, coin, crash, fall, drive, back, continue, restart, music, leaderboards, ad, exit";

	// The achievements as the Play Console holds them: the ids that GPServices names.
	static readonly string[] achievements = {
		"CgkI_byNrMwKEAIQAA", "Score 100", "CgkI_byNrMwKEAIQBA", "Score 500", "CgkI_byNrMwKEAIQCA", "Score 1000",
		"CgkI_byNrMwKEAIQBQ", "Score 10000", "CgkI_byNrMwKEAIQCQ", "1 coin", "CgkI_byNrMwKEAIQAg", "20 coins",
		"CgkI_byNrMwKEAIQAw", "100 coins", "CgkI_byNrMwKEAIQCg", "1000 coins", "CgkI_byNrMwKEAIQAQ", "First crash" };

	// A fresh start of the game, then the menu and the game scene with the car picked (null: the default car).
	public static void Start(string carName) {
		// Clears the scene and every saved pref, so values such as the coin total start empty;
		// Menu becomes level 0 and Level becomes level 1 by their order here.
		EngineHost.Start(Menu, Level);
		// Prefab takes the object out of the scene before GPServices is added, so that component
		// does not wake here; a copy made by Instantiate wakes instead.
		EngineHost.Prefab(new GameObject("GPManager"), "GPManager").AddComponent<GPServices>();
		// The array alternates id and name, so pair i is entries 2i and 2i+1: 18 entries give 9
		// achievements, all revealed. Declare also drops every event handler, so it has to come
		// before Play loads any scene.
		GooglePlayManager.Declare(Enumerable.Range(0, achievements.Length / 2)
			.Select(i => new GPAchievement(achievements[2 * i], achievements[2 * i + 1], GPAchievementState.STATE_REVEALED)).ToArray());
		Play(carName);
	}

	// Loads the menu, lets it run a second, picks the car as the menu would and loads the game scene.
	public static void Play(string carName) {
		// Destroys what is not kept and builds the menu; the menu's behaviours wake only after
		// Menu has returned.
		Application.LoadLevel(0);
		// Thirty frames, so the menu scripts get their Start and a second of Update before the car
		// is picked.
		Run(1);
		MenuManager.CarName = carName;
		// The showroom's fire truck stands still: its script comes on when it is picked, so that its
		// ladder is made in the game scene.
		FireTruckScript truck = GameObject.Find(carName)?.GetComponent<FireTruckScript>();
		// truck is null for a null name, a name with no active object, or a car without
		// FireTruckScript; enabling a woken, active script calls its OnEnable at once.
		if (truck != null)
			truck.enabled = true;
		Application.LoadLevel(1);
		// One frame runs Start on every new behaviour and then the first Update, in which Spawner
		// lays the first road.
		Run(FrameTime);
	}

	public static void Run(float seconds) {
		// The frame count is seconds / FrameTime rounded: 1 gives 30 frames, 0.01 gives 0.3 and so
		// no frame, and zero or negative times give none.
		for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--)
			EngineHost.Frame(FrameTime);
	}

	/// <summary>
	/// Null in the menu, which has no Game Manager, or when that object is inactive, since Find
	/// sees only active objects; Program stops reading actions then.
	/// </summary>
	public static GameManager Manager => GameObject.Find("Game Manager")?.GetComponent<GameManager>();

	// The car model that GameManager took.
	public static Transform PickedCar(GameManager gm) => Enumerable.Range(0, gm.Car.childCount).Select(gm.Car.GetChild).First(t => t.GetComponent<MeshRenderer>() != null);

	/// <summary>
	/// Inactive children are the free ones the Spawner reuses, so only active ones count as laid.
	/// It needs the game scene, where Level makes the pools.
	/// </summary>
	public static IEnumerable<Transform> Laid(string pool) {
		Transform t = GameObject.Find(pool).transform;
		return Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf);
	}

	// The road pieces laid, turns and straights.
	public static IEnumerable<Transform> Road() => Laid("Turns").Concat(Laid("Straights"));

	/// <summary>
	/// An icon counts only while it is active and its x scale is above 0.5, so one scaled down to
	/// half or less drops out even while still active.
	/// </summary>
	public static int Lives(GameManager gm) => gm.Lives.Count(l => l.gameObject.activeSelf && l.localScale.x > 0.5f);

	// One player action, with the frames it takes; false for an unknown one.
	public static bool Do(string action) {
		string[] words = action.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Defaults to 1 second when no number is given or it does not parse; the invariant culture
		// reads "wait 0.5" as half a second, 15 frames, in any locale.
		float seconds = words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) ? s : 1;
		GameManager gm = Manager;
		// An empty action gives null, which falls to default and returns false.
		switch (words.FirstOrDefault()) {
		case "play": gm.OnStartScreenPlayClicked(); break;
		case "drift":
			// Drift state and point zone are set around the run and undone in reverse order.
			gm.SetDriftingState(true);
			gm.IncreasePointZone();
			Run(seconds);
			gm.DecreasePointZone();
			gm.SetDriftingState(false);
			break;
		case "wait": Run(seconds); break;
		case "coin": gm.OnCoinCollected(); break;
		case "crash":
			// Fakes a hit against the building Level places at (30, 0, 30): every MonoBehaviour on
			// the car object gets OnCollisionEnter, and an error is logged if none of them has it.
			gm.Car.SendMessage("OnCollisionEnter", new Collision(GameObject.Find("StaticBuilding").GetComponent<BoxCollider>()));
			// A second of frames lets delayed work such as Invoke calls and coroutines finish
			// before Status reads the result.
			Run(1);
			break;
		case "fall":
			gm.OnVehicleEnteredDeathZone();
			Run(1);
			break;
		// OrderBy sorts nearest first, so Last is the laid piece farthest from the car; on the
		// next frame the Spawner sees a new nearest piece, lays pieces ahead of it and returns
		// those behind.
		case "drive": gm.Car.position = Road().OrderBy(p => Vector3.Distance(p.position, gm.Car.position)).Last().position; break;
		// Input.GetKeyUp sees the release during the frame run at the end of Do, after which it is
		// cleared.
		case "back": EngineHost.ReleaseKey(KeyCode.Escape); break;
		case "continue": gm.OnContinuePressed(); break;
		case "restart": gm.OnResetLevelButtonPressed(); break;
		case "music": gm.SwitchMusicClicked(); break;
		case "leaderboards": gm.OnLeaderBoardsButtonPressed(); break;
		case "ad": gm.OnAdButtonPressed(); break;
		case "exit": gm.OnExitButtonPressed(); break;
		// No frame runs for an unknown action.
		default: return false;
		}
		// One frame after each known action lets the scripts react before Status reads the scene.
		Run(FrameTime);
		return true;
	}

	public static string Status() {
		GameManager gm = Manager;
		// With no Game Manager this is the menu, whose Turntable is reported in whole degrees.
		if (gm == null)
			return "menu: turntable at " + GameObject.Find("Turntable").transform.rotation.eulerAngles.y.ToString("F0") + " degrees";
		// The cast drops the fraction, so a score of 123.9 shows as 123.
		string status = $"score {(int)gm.Score}, difficulty {gm.Difficulty}, lives {Lives(gm)}, coins {CoinManager.Instance.CoinCount}";
		if (gm.StartScreen.gameObject.activeSelf)
			status += ", start screen";
		if (gm.PauseMenu.activeSelf)
			status += ", pause menu";
		if (gm.DeathScreen.gameObject.activeSelf)
			status += $", death screen (score {gm.DeathScreenCurrentScore.text}, best {gm.DeathScreenBestScore.text}, rank {gm.DeathScreenRank.text})";
		status += ", music " + (gm.Music.isPlaying ? "on" : "off");
		// Find looks only at direct children; MenuCar always makes both lights, while a model
		// built by CarModel alone, as DefaultCar is, has no Light1 and skips the lights part.
		Transform car = PickedCar(gm), light1 = car.Find("Light1"), light2 = car.Find("Light2");
		status += ", car " + car.name;
		if (light1 != null)
			status += $" (lights {(light1.gameObject.activeSelf ? "1" : "-")}{(light2.gameObject.activeSelf ? "2" : "-")}, siren {(car.GetComponent<AudioSource>().isPlaying ? "on" : "off")})";
		// Instantiate names a copy after its source plus "(Clone)", so this finds a copy of the
		// Ladder prefab.
		GameObject ladder = GameObject.Find("Ladder(Clone)");
		if (ladder != null)
			status += ", ladder at " + ladder.transform.rotation.eulerAngles.y.ToString("F0") + " degrees";
		return status + $", road {Road().Count()} pieces, {Laid("Buildings").Count()} buildings, time scale {Time.timeScale}";
	}

	static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) {
		var g = new GameObject(name);
		// SetParent keeps the world position, so the local position is set after it to place the
		// object relative to its parent.
		g.transform.SetParent(parent);
		g.transform.localPosition = new Vector3(x, y, z);
		return g;
	}

	static GameObject Hidden(string name, Transform parent) {
		GameObject g = Make(name, parent);
		// Behaviours added later to the inactive object do not wake until it is shown.
		g.SetActive(false);
		return g;
	}

	static GameObject CarModel(string name, Transform parent) {
		GameObject car = Make(name, parent);
		// The MeshRenderer is what PickedCar looks for among the car's children.
		car.AddComponent<MeshRenderer>();
		car.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
		// The wheel markers sit at x -1 and x 1, 1.5 forward of the centre.
		Make("wheel_front_left_tmp", car.transform, -1, 0, 1.5f);
		Make("wheel_front_right_tmp", car.transform, 1, 0, 1.5f);
		return car;
	}

	// A menu car with two lights and a siren, run by the script T.
	static T MenuCar<T>(string name, int id, int price, Transform parent) where T : MonoBehaviour, new() {
		GameObject car = CarModel(name, parent);
		CarManager data = car.AddComponent<CarManager>();
		data.Id = id;
		data.Price = price;
		data.Name = name;
		// dynamic sets Light1, Light2 and SirenSource by name at run time, so a T without those
		// members fails only when MenuCar runs.
		dynamic script = car.AddComponent<T>();
		script.Light1 = Hidden("Light1", car.transform);
		script.Light2 = Hidden("Light2", car.transform);
		script.SirenSource = car.AddComponent<AudioSource>();
		return script;
	}

	static void Menu() {
		Transform cars = Make("GameCars").transform;
		MenuCar<AmbulanceCar>("Ambulance", 1, 0, cars);
		MenuCar<CopCar>("PoliceCar", 2, 500, cars);
		FireTruckScript truck = MenuCar<FireTruckScript>("FireTruck", 3, 1000, cars);
		// The spawn point is 1.5 above the truck's origin.
		truck.LadderSpawnPoint = Make("LadderSpawnPoint", truck.transform, 0, 1.5f, 0).transform;
		// The prefab is out of the scene, so Find never sees it; its copies appear as
		// Ladder(Clone).
		truck.LadderPrefab = EngineHost.Prefab(new GameObject("Ladder"));
		// Disabled before the level wakes, so the script gets Awake but no OnEnable, Start or
		// Update until Play enables it.
		truck.enabled = false;
		Make("Turntable").AddComponent<CarShowroomRotate>();
	}

	static void Building(string name, Transform parent, float x, float z) {
		GameObject building = Make(name, parent, x, 0, z);
		// Layer 9 puts the building in the spawner mask.
		building.layer = BuildingLayer;
		BoxCollider box = building.AddComponent<BoxCollider>();
		// The 4 by 4 by 4 box centred 2 up spans y 0 to 4, so it stands on the tile.
		box.center = new Vector3(0, 2, 0);
		box.size = new Vector3(4, 4, 4);
	}

	// A 10 by 10 road tile with two building spots beside the road and the spot where the next piece goes.
	static void Piece(string name, float nextX, float nextZ, float turn, float spotX, float spotZ) {
		GameObject piece = Make(name);
		piece.layer = RoadLayer;
		piece.AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
		BuildingSpawner spawner = piece.AddComponent<BuildingSpawner>();
		spawner.LayerHitMask = 1 << RoadLayer | 1 << BuildingLayer;
		// One spot is at local x -8 and the other at (spotX, spotZ); with the tile spanning -5 to
		// 5, a 4-wide building at 8 covers 6 to 10, just outside it.
		spawner.BuildingSpots = new[] { Make("BuildingSpot", piece.transform, -8, 0, 0).transform, Make("BuildingSpot", piece.transform, spotX, 0, spotZ).transform };
		// For a straight the next piece goes 10 ahead on z; for a turn it goes to x 10, turned 90
		// degrees, so a turn laid unrotated at the origin sends the road along +x.
		Make("NextPieceSpawnPoint", piece.transform, nextX, 0, nextZ).transform.localRotation = Quaternion.Euler(0, turn, 0);
	}

	/// <summary>
	/// Everything made here wakes only after Level returns, so each Awake sees the fields set
	/// below.
	/// </summary>
	static void Level() {
		GameObject manager = Make("Game Manager");
		GameManager gm = manager.AddComponent<GameManager>();
		// Spawner sits on the same object as GameManager and fetches it with GetComponent.
		manager.AddComponent<Spawner>();
		GUIManager gui = manager.AddComponent<GUIManager>();
		gm.Car = Make("Car").transform;
		gm.Car.gameObject.AddComponent<BoxCollider>();
		// The crash action sends its collision message to this object's behaviours.
		gm.Car.gameObject.AddComponent<CarColliderCheck>();
		gm.SkidMarks = new[] { "SkidMarkLeft", "SkidMarkRight" }.Select(n => {
			GameObject skid = Make(n, gm.Car);
			// The TrailRenderer goes on first, so the helper finds it when it wakes.
			skid.AddComponent<TrailRenderer>();
			return skid.AddComponent<TrailRendererHelper>();
		}).ToArray();
		gm.DefaultCar = CarModel("DefaultCar", null);
		gm.DefaultCar.AddComponent<EdgeShadingCar>();
		// Kept hidden at the root, so its EdgeShadingCar does not wake with the level.
		gm.DefaultCar.SetActive(false);
		GameObject camera = Make("Main Camera");
		// Camera.main looks for this tag.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<Antialiasing>().enabled = false;
		camera.AddComponent<EdgeDetection>().enabled = false;
		Make("TempScore").AddComponent<TextMesh>().fontSize = 32;
		Make("TempDiff").AddComponent<TextMesh>().fontSize = 32;
		Transform ui = Make("Canvas").transform;
		gm.StartScreen = Make("StartScreen", ui).transform;
		gm.PauseMenu = Hidden("PauseMenu", ui);
		// GameManager and GUIManager share one death screen.
		gm.DeathScreen = gui.DeathScreen = Hidden("DeathScreen", ui).transform;
		gm.DeathScreenCurrentScore = Make("CurrentScore", gm.DeathScreen).AddComponent<Text>();
		gm.DeathScreenBestScore = Make("BestScore", gm.DeathScreen).AddComponent<Text>();
		gm.DeathScreenRank = Make("Rank", gm.DeathScreen).AddComponent<Text>();
		gm.CoinsCountText = Make("CoinsCount", ui);
		gm.CoinsCountText.AddComponent<Text>();
		gm.LoadingScreen = Hidden("LoadingScreen", ui);
		gm.MusicButton = Hidden("MusicButton", ui).AddComponent<Image>();
		gm.MusicOn = new Sprite { name = "MusicOn" };
		gm.MusicOff = new Sprite { name = "MusicOff" };
		// One icon per life, using MaxLives as GameManager holds it before waking.
		gm.Lives = Enumerable.Range(0, gm.MaxLives).Select(i => Make("Life" + i, ui).transform).ToArray();
		gm.CarCrashedParticleEmiter = Hidden("CrashParticles", gm.Car).transform;
		gm.CarSpawnPosition = Make("CarSpawnPosition").transform;
		gm.BumpAudioObject = Make("BumpSound").AddComponent<AudioSource>();
		gm.CoinPickupAudio = Make("CoinSound").AddComponent<AudioSource>();
		gm.Music = Make("Music").AddComponent<AudioSource>();
		gm.StaticBuildings = Make("StaticBuildings");
		// The crash action finds this building by name, so it has to keep that name and stay
		// active.
		Building("StaticBuilding", gm.StaticBuildings.transform, 30, 30);
		GameObject ground = Make("Ground", null, 0, -1, 0);
		ground.tag = "ColliderPlane";
		// The box is 1000 by 1 by 1000 with its centre at y -1, so its top is at y -0.5.
		ground.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
		// Empty pool roots that Spawner finds by name in its Start.
		Make("Turns");
		Make("Straights");
		Make("Buildings");
		Piece("RoadTurn", 10, 0, 90, 0, 8);
		Piece("RoadStraight", 0, 10, 0, 8, 0);
		Transform originals = Make("BuildingOriginals").transform;
		Building("House", originals, 0, 0);
		Building("Tower", originals, 0, 0);
		Make("EditorCopyCheck").AddComponent<EditorCopyCheck>();
	}
}
