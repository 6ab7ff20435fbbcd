/*
 * Walker zombie that differs only by reporting the Nightmare character type.
 */
using UnityEngine;

public class ZombieNightmare : ZombieWalker
{
    public ZombieNightmare()
    {
        characterType = Character.ECharacterType.Nightmare;
    }
}
