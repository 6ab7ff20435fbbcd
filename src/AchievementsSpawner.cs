/*
 * Unity component that calls Achievements.SocialLogin when it awakes.
 */
using UnityEngine;

public class AchievementsSpawner : MonoBehaviour
{
    private void Awake()
    {
        Achievements.SocialLogin();
    }
}
