/*
 * Spawns a ladder at a spawn point and keeps it pinned there every frame while the truck is
 * active. Each collected coin may trigger a timed spin of the ladder with alternating lights and
 * the siren. Once the spin time runs out, the lights and siren stop and the ladder eases back to
 * the truck's rotation.
 */
using UnityEngine;

public class FireTruckScript : MonoBehaviour {
	public Transform LadderSpawnPoint;
	public GameObject LadderPrefab;
	public GameObject Light1, Light2;
	public AudioSource SirenSource;
	/// <summary>
	/// Compared against Random.Range(0, 100), which yields 0 to 99, so 15 means a 15% chance per
	/// coin; 0 never triggers and 100 or more always does.
	/// </summary>
	public int CrazedChance = 15;

	private Vector3 startRotationEuler;
	private GameObject LadderInstance;
	private Transform LadderInstanceTransform;

	private float crazedRotationTime, rotation, lightTimer;
	private bool positiveRotation = true;

	// Use this for initialization
	void Start () {
		LadderInstance = Instantiate(LadderPrefab, LadderSpawnPoint.position, LadderSpawnPoint.rotation);
		LadderInstanceTransform = LadderInstance.transform;
		startRotationEuler = LadderInstanceTransform.rotation.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		if(this.gameObject.activeSelf){
			LadderInstanceTransform.position = LadderSpawnPoint.position;

			if(crazedRotationTime > 0){
				// Clamping at 0 lets the exact equality test below fire on the frame the spin
				// ends.
				crazedRotationTime = Mathf.Max(crazedRotationTime - Time.deltaTime, 0);
				LadderInstanceTransform.rotation = Quaternion.Euler(
					startRotationEuler.x,
					rotation,
					startRotationEuler.z
				);
				// At 720 degrees per second, the 3 seconds added by GoCrazy give six full turns.
				rotation += 720 * Time.deltaTime * (positiveRotation ? 1 : -1);

				lightTimer = Mathf.Max(lightTimer - Time.deltaTime, 0);
				if(lightTimer == 0){
					SwitchLights();
					lightTimer = 0.2f;
				}

				if(crazedRotationTime == 0){
					SirenSource.Stop();
					TurnOffLights();
				}
			} else {
				// Moves the ladder a fraction 3 * deltaTime of the remaining gap each frame, about
				// 5% at 60 fps, so it slows as it nears the truck's rotation.
				LadderInstanceTransform.rotation = Quaternion.Lerp(LadderInstanceTransform.rotation, this.transform.rotation, 3 * Time.deltaTime);
			}
		}
	}

	void GoCrazy(){
		// Only a trigger while idle picks a direction and starts the lights and siren; a trigger
		// during a spin just extends it, so a second trigger 1 s in leaves 5 s.
		if(crazedRotationTime == 0){
			rotation = LadderInstanceTransform.rotation.eulerAngles.y;
			positiveRotation = Random.Range(0, 2) == 1;
			SwitchLights();
			SirenSource.Play();
		}
		crazedRotationTime += 3;
	}

	/// <summary>
	/// If both lights are off, this turns on only Light1; after that the two alternate.
	/// </summary>
	void SwitchLights(){
		if(Light1.activeSelf){
			Light1.SetActive(false);
			Light2.SetActive(true);
		} else if(Light2.activeSelf) {
			Light1.SetActive(true);
			Light2.SetActive(false);
		} else {
			Light1.SetActive(true);
		}
	}

	void TurnOffLights(){
		Light1.SetActive(false);
		Light2.SetActive(false);
	}

	public void CoinCollected(){
		if(Random.Range(0, 100) < CrazedChance){
			GoCrazy();
		}
	}
}
