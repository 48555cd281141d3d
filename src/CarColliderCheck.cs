/*
 * Tells the GameManager on the "Game Manager" object that the vehicle crashed whenever this object
 * collides with anything not tagged ColliderPlane.
 */
using UnityEngine;

public class CarColliderCheck : MonoBehaviour
{
    private GameManager gameManager;

    void Start()
    {
        GameObject g = GameObject.Find("Game Manager");
        this.gameManager = g.GetComponent<GameManager>();
    }

  
    void Update()
    {
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.collider.tag != "ColliderPlane")
        {
            gameManager.OnVehicleCrashed();
        }
    }

}
