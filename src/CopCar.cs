/*
 * On a collected coin, may start a timed burst of siren and alternating lights; Update counts the
 * time down, swaps the two lights every 0.2 seconds, and stops the siren and darkens both lights
 * when it ends.
 */
using UnityEngine;

public class CopCar : MonoBehaviour
{
    public GameObject Light1;
    public GameObject Light2;
    public AudioSource SirenSource;

    private float crazedRotationTime;
    public int CrazedChance = 15;
    private float lightTimer = 0.2f;

    // Use this for initialization
    void Start ()
    {
    }
	
	// Update is called once per frame
	void Update () {

        if(gameObject.activeSelf && crazedRotationTime > 0)
        {
            // Clamping at zero lets the exact comparison below detect the end.
            crazedRotationTime = Mathf.Max(crazedRotationTime - Time.deltaTime, 0);
            if(crazedRotationTime == 0)
            {
                SirenSource.Stop();
                TurnOffLights();
                
            }
            else
            {

                

                lightTimer = Mathf.Max(lightTimer - Time.deltaTime, 0);
                if(lightTimer == 0)
                {
                    SwitchLights();
                    lightTimer = 0.2f;
                }
            }
        }
    }

    void GoCrazy()
    {

        // Adds rather than resets, so a trigger during a burst extends it by 3 seconds.
        crazedRotationTime += 3;
        lightTimer = 0.2f;
        SwitchLights();
        SirenSource.Play();
    }


    void SwitchLights()
    {
        if (Light1.activeSelf)
        {
            Light1.SetActive(false);
            Light2.SetActive(true);
        }
        else if (Light2.activeSelf)
        {
            Light1.SetActive(true);
            Light2.SetActive(false);
        }
        else
        {
            // With both lights off, only Light1 turns on, starting the alternation.
            Light1.SetActive(true);
        }

    }

    void TurnOffLights()
    {
        Light1.SetActive(false);
        Light2.SetActive(false);

    }

    public void CoinCollected()
    {
        // Random.Range(0,100) yields 0 to 99, so CrazedChance 15 triggers on 15 of 100 values.
        if(Random.Range(0,100) < CrazedChance)
        {
            GoCrazy();
        }
    }

}
