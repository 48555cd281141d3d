/*
 * Spins the object about its vertical axis at 150 degrees per second.
 */
using UnityEngine;

public class CarShowroomRotate : MonoBehaviour
{
    private float rotation = 0f;

    void Start()
    {
    }

    void Update()
    {
        rotation += 150f * Time.deltaTime;
        // Keeps the angle within one turn; 361 wraps to 1.
        if (rotation > 360f)
        {
            rotation -= 360f;
        }
        
        gameObject.transform.rotation = Quaternion.Euler(0, rotation, 0);
    }
}
