/*
 * Holds a car's id, price and name, and keeps its game object alive across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarManager : MonoBehaviour
{
    public int Id;
    public int Price;
    public string Name;

    void Start()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    public void MenuInstancesInit()
    {
        GameObject cars = GameObject.Find("GameCars");
    }

    void Update()
    {
    }
}
