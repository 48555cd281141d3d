using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class EdgeShadingCar : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void CarSelectedAsActive()
    {
        // Needs a camera tagged MainCamera that carries EdgeDetection, or this throws.
        Camera.main.GetComponent<EdgeDetection>().enabled = true;
    }
}
