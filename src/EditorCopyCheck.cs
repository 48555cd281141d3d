/*
 * Fills the scene's Turns, Straights and Buildings containers up to set child counts on wake. Each
 * container is found by name. Road pieces are cloned from a named original, which is then moved in
 * as well. Buildings are cloned from each child of BuildingOriginals, and those originals are
 * moved in afterwards. A container already at its count gets nothing added.
 */
using UnityEngine;

public class EditorCopyCheck : MonoBehaviour
{
    public Transform Turns;
    public Transform Straights;
    public Transform Buildings;
    public int TurnsCount = 25;
    public int StraightsCount = 25;
    public int BuildingsCount = 25;

    void Awake()
    {
        Turns = GameObject.Find("Turns").transform;
        Straights = GameObject.Find("Straights").transform;
        Buildings = GameObject.Find("Buildings").transform;

        if (Turns.childCount < TurnsCount)
        {
            // The minus one leaves room for the original, which is reparented after cloning: a
            // target of 25 with 3 children gives 21 clones plus the original, making 25.
            SpawnNeeded(TurnsCount - Turns.childCount - 1, "RoadTurn", Turns);
        }
        if (Straights.childCount < StraightsCount)
        {
            SpawnNeeded(StraightsCount - Straights.childCount - 1, "RoadStraight", Straights);
        }
        if(Buildings.childCount < BuildingsCount)
        {
            SpawnBuildings();
        }
    }

    void SpawnBuildings()
    {
        Transform originParent = GameObject.Find("BuildingOriginals").transform;
        int origChildCount = originParent.childCount;
        Transform[] originChildren = new Transform[origChildCount];
        for(int i = 0; i < origChildCount; i++)
        {
            originChildren[i] = originParent.GetChild(i);
        }
        // Division is integer and happens before doubling, so 25 buildings over 4 originals gives
        // 6 × 2 = 12 clones of each.
        int countPerOriginal = BuildingsCount / origChildCount * 2;
        foreach(Transform trans in originChildren)
        {
            SpawnNeeded(countPerOriginal, trans.gameObject, Buildings, false);
        }
        // Always taking child 0 works because each SetParent removes that child from originParent,
        // shrinking its count until the loop ends.
        while(originParent.childCount > 0)
        {
            originParent.GetChild(0).SetParent(Buildings);
        }
    }

    void SpawnNeeded(int count, GameObject original, Transform parent, bool reparentOriginal)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject newThing = Instantiate(original);
            newThing.transform.SetParent(parent);
        }
        if (reparentOriginal)
        {
            original.transform.SetParent(parent);
        }
    }

    void SpawnNeeded(int count, string originalName, Transform parent)
    {
        GameObject originalObj = GameObject.Find(originalName);
        SpawnNeeded(count, originalObj, parent, true);
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
