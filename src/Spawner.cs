using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays the road from the pooled pieces under "Turns" and "Straights", starting at the car's spawn
/// position, each piece where the one before ends (its child NextPieceSpawnPoint), and keeps it laid
/// ahead of the car. Buildings come from the pool under "Buildings" and go back with their piece.
/// </summary>
public class Spawner : MonoBehaviour {

	public int PiecesAhead = 5;

	public int PiecesBehind = 2;

	// Percent of turns at difficulty 0, and what each difficulty step adds.
	public int TurnChance = 20;
	public int TurnChancePerDifficulty = 5;

	private GameManager gameManager;

	private Transform turns, straights, buildings;

	private List<Transform> road = new List<Transform>();

	private Dictionary<Transform, List<Transform>> pieceBuildings = new Dictionary<Transform, List<Transform>>();

	private Transform nextSpot;

	private int difficulty = 1;

	void Start() {
		gameManager = GetComponent<GameManager>();
		turns = GameObject.Find("Turns").transform;
		straights = GameObject.Find("Straights").transform;
		buildings = GameObject.Find("Buildings").transform;
	}

	// The first road is laid here rather than in Start, so every piece's BuildingSpawner has started.
	void Update() {
		if (road.Count == 0) {
			LevelReset();
		}
		int nearest = 0;
		for (int i = 1; i < road.Count; i++) {
			if (Distance(road[i]) < Distance(road[nearest])) {
				nearest = i;
			}
		}
		while (road.Count - 1 - nearest < PiecesAhead) {
			LayPiece();
		}
		for (; nearest > PiecesBehind; nearest--) {
			ReturnPiece(road[0]);
			road.RemoveAt(0);
		}
	}

	private float Distance(Transform piece) {
		return Vector3.Distance(piece.position, gameManager.Car.position);
	}

	public void DifficultyChanged(int newDifficulty) {
		difficulty = newDifficulty;
	}

	public void LevelReset() {
		foreach (Transform pool in new[] { turns, straights, buildings }) {
			for (int i = 0; i < pool.childCount; i++) {
				pool.GetChild(i).gameObject.SetActive(false);
			}
		}
		road.Clear();
		pieceBuildings.Clear();
		nextSpot = gameManager.CarSpawnPosition;
		LayPiece();
	}

	private void LayPiece() {
		bool turn = Random.Range(0, 100) < TurnChance + TurnChancePerDifficulty * difficulty;
		Transform piece = Unused(turn ? turns : straights) ?? Unused(turn ? straights : turns);
		piece.position = nextSpot.position;
		piece.rotation = nextSpot.rotation;
		piece.gameObject.SetActive(true);
		nextSpot = piece.Find("NextPieceSpawnPoint");
		road.Add(piece);
		pieceBuildings[piece] = new List<Transform>();
		piece.SendMessage("OnSpawn");
	}

	private void ReturnPiece(Transform piece) {
		foreach (Transform building in pieceBuildings[piece]) {
			building.gameObject.SetActive(false);
		}
		pieceBuildings.Remove(piece);
		piece.gameObject.SetActive(false);
	}

	private Transform Unused(Transform pool) {
		for (int i = 0; i < pool.childCount; i++) {
			if (!pool.GetChild(i).gameObject.activeSelf) {
				return pool.GetChild(i);
			}
		}
		return null;
	}

	// Sent by a laid piece's BuildingSpawner for each free spot.
	public void SpawnBuilding(Transform piece, Transform spot) {
		Transform building = Unused(buildings);
		if (building == null) {
			return;
		}
		building.position = spot.position;
		building.rotation = spot.rotation;
		building.gameObject.SetActive(true);
		pieceBuildings[piece].Add(building);
	}
}
