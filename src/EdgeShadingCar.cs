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
        Camera camera = Camera.main;
        // Needs a camera tagged MainCamera that carries EdgeDetection, or this throws.
        camera.GetComponent<EdgeDetection>().enabled = true;
    }
}
