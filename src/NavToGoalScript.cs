/*
 * Shows a goal marker on a target object and points the car's navigation aid at it. NavToGoal
 * records the target, creates or reactivates the "nav_goal" marker and, unless only the effect is
 * wanted, sets either the NavTracker goal or the enemy indicator. While the component is enabled,
 * Update keeps the marker on the moving target. StopNav hides the marker with a "nav_done" effect,
 * clears both aids and disables the component.
 */
using UnityEngine;

public class NavToGoalScript : MonoBehaviour 
{
    private GameObject target;
    private GameObject worldGoal;

    private void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (worldGoal && target && worldGoal.transform.position != target.transform.position)
        {
            worldGoal.transform.position = target.transform.position;            
        }
    }

    private void TriggerNavDoneFX()
    {
        // Spawns at the marker's current position, so worldGoal must exist when this is called.
        GameObject go = Instantiate(Resources.Load("nav_done")) as GameObject;
        go.transform.position = worldGoal.transform.position;
    }

    public void NavToGoal(GameObject gob, bool useNavArrows)
    {
        NavToGoal(gob, useNavArrows, false);
    }

    public void NavToGoal(GameObject gob, bool useNavArrows, bool justShowNavDestEffect)
    {
        // A null goal is treated as a request to stop navigation.
        if (!gob)
        {
            StopNav();
            return;
        }

        target = gob;
 
        // Show the nav goal effect
        if (!worldGoal)
        {
            var prefabEffect = (GameObject)Resources.Load("nav_goal");
            worldGoal = Instantiate(prefabEffect) as GameObject;
        }
        else if (worldGoal.active)
        {
            // Runs before the marker is moved below, so the done effect plays at the previous
            // goal.
            TriggerNavDoneFX();
        }
		else
		
		{
			worldGoal.SetActiveRecursively(true);
		}
        worldGoal.transform.position = gob.transform.position;		

        if (!justShowNavDestEffect)
        {
            if (useNavArrows)
            {
                GameManagerScript.get().carControl.GetComponent<NavTracker>().Goal_ = gob;
            }
            else
            {            
                // hack for alien target object
                GameManagerScript.get().carControl.SetEnemyIndicatorTarget_(gob);
            }
        }

        // Enabling the component lets Update follow the target; StopNav disables it again.
        this.enabled = true;
    }

    public void StopNavDestEffect()
    {
        if (worldGoal != null && worldGoal.active)
        {
            worldGoal.SetActiveRecursively(false);
            TriggerNavDoneFX();
        }
    }

    public void StopNavIfGoal(GameObject obj)
    {
        // Compares references, so only the object currently being tracked stops navigation.
        if (target == obj)
        {
            StopNav();
        }
    }

    public void StopNav()
    {
        StopNavDestEffect();

        // Clear nav arrows in case we're using them
        GameManagerScript.get().carControl.GetComponent<NavTracker>().Goal_ = null;

        // Clear the hacked in target for alien target object in case we're using that
        GameManagerScript.get().carControl.SetEnemyIndicatorTarget_(null);

        this.enabled = false;
    }
}
