/*
 * Plays the siren and flashes the ambulance lights for a short spell, started by chance when a
 * coin is collected. CoinCollected rolls the chance and GoCrazy starts or extends the spell.
 * Update then counts the spell down each frame, swapping the two lights every 0.2 seconds, and
 * turns everything off when the count reaches zero.
 */
using UnityEngine;

public class AmbulanceCar : MonoBehaviour
{

    public GameObject Light1 = null;
    public GameObject Light2 = null;
    public AudioSource SirenSource;
    public int CrazedChance = 15;

    private float crazedRotationTime = 0f;
    private float lightTimer = 0.2f;

    void Start()
    {

    }

    void Update()
    {
        if (gameObject.activeSelf)
        {
            if(crazedRotationTime > 0f)
            {
                crazedRotationTime = Mathf.Max(crazedRotationTime - Time.deltaTime, 0f);

                // The Max clamp above makes the timer land exactly on zero, so this equality check
                // is reliable.
                if(crazedRotationTime == 0f)
                {
                    SirenSource.Stop();
                    TurnOffLights();
                }
                else
                {
                    lightTimer = Mathf.Max(lightTimer - Time.deltaTime, 0f);
                    if(lightTimer == 0f)
                    {
                        SwitchLights();
                        lightTimer = 0.2f;
                    }
                }
            }
        }
    }

    void GoCrazy()
    {
        // Adds rather than sets, so a collection during a spell extends it; 1.2 seconds left
        // becomes 4.2.
        this.crazedRotationTime += 3f;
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
            // With both lights off, only Light1 turns on, and the following calls alternate from
            // there.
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
        // The integer Range returns 0 to 99, so CrazedChance acts as a percentage; 15 succeeds on
        // 15 of 100 outcomes.
        if (Random.Range(0, 100) < CrazedChance)
        {
            GoCrazy();
        }
    }


}
