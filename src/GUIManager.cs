using UnityEngine;


/// <summary>
/// Toggles the death screen by setting its object's active state.
/// </summary>
public class GUIManager : MonoBehaviour {
	public Transform DeathScreen;
	private GameManager gameManager;
	// Use this for initialization
	void Start () {
		// Null unless a GameManager sits on this object.
		gameManager = this.gameObject.GetComponent<GameManager> ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void HideDeathScreen(){
		DeathScreen.gameObject.SetActive(false);
	}

	public void ShowDeathScreen(){
		DeathScreen.gameObject.SetActive (true);
	}
	public void OnRestartButtonClick () {
	}
}
