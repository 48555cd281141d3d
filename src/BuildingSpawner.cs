/*
 * For each of BuildingSpots whose area is empty, asks the Spawner on the "Game Manager" object to
 * place a building. A downward raycast against LayerHitMask tests whether an area is empty, and
 * Start must run first to find the Spawner.
 */
using UnityEngine;


public class BuildingSpawner : MonoBehaviour
{
    public Transform[] BuildingSpots;
    public LayerMask LayerHitMask;

    private Vector3 longerDownVector = Vector3.down * 100f;
    private Vector3 topVector;
    private Vector3 offsetVector = new Vector3(0, 50, 0);
    private Spawner spawner;

    void Start()
    {
        topVector = new Vector3(0, -10, 0);
        GameObject g = GameObject.Find("Game Manager");
        this.spawner = g.GetComponent<Spawner>();
    }

    void Update()
    {
    }

    public void OnSpawn()
    {
        foreach (Transform transformSpot in BuildingSpots)
        {
            if (isAreaNextFree(transformSpot.position))
            {
                spawner.SpawnBuilding(this.transform, transformSpot); 
            }
           
        }
    }

    private bool isAreaNextFree(Vector3 position)
    {
        RaycastHit hit;
        bool free = true;

        // The ray starts 50 units above the spot and travels 100 units down, covering 50 above to
        // 50 below; any masked hit marks the spot occupied.
        if (Physics.Raycast(position + offsetVector, longerDownVector, out hit, 100f, LayerHitMask))
        {
            free = false;
        }

        return free;
    }
}
