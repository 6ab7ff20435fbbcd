/*
 * While a car trigger other than the hero camera look-ahead trigger stays inside this collider,
 * the car is told to slow down on each physics step.
 */
using UnityEngine;

public class WebSplat : MonoBehaviour
{
    private bool bIn;
    private float timer;

    public virtual void OnTriggerStay(Collider other)
    {
        GameObject go = other.gameObject;
        CarTriggerScript car_trigger_script =
            go.GetComponent<CarTriggerScript>();
        if (!car_trigger_script ||
             car_trigger_script.isHeroCamLookAheadTrigger) {
            return;
        }
        car_trigger_script.carControl.DoStickySlowDown();
    }

    private void Update()
    {
        if (timer > 0f)
        {
            // Destroys this object once a positive timer has counted down to zero.
            if ((timer -= Time.deltaTime) <= 0f)
            {
                L.Log("Destroy!");
                Destroy(gameObject);
            }
        }
    }
}
