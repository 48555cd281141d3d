using UnityEngine;

public class MenuManager : MonoBehaviour {

	// Name of the car picked in the menu; null when no menu ran.
	public static string CarName;
}
