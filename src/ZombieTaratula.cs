/*
 * Taratula variant of the behemoth that sets its own type and melee source and starts with Run
 * off. It also registers a debug toggle. When switched on, the toggle turns itself back off and
 * spawns a Taratula 4 units to the car's right at height 0. The spawn uses the mission gear score
 * when level parameters exist.
 */
using UnityEngine;

public class ZombieTaratula : ZombieBehemoth
{
    private ZombieTaratula()
    {
        characterType = Character.ECharacterType.Taratula;
        meleeDamageSource = DamageInfo.ESource.Taratula_Melee;
    }

    public void Start()
    {
        base.Start();
        Run = false;
    }

    private static void SpawnT(bool b, DebugOptionBool o)
    {
        if (!b)
        {
            return;
        }
        o.Set(false);
        CharacterManagerScript.SpawnParams spawnParams = new CharacterManagerScript.SpawnParams();
        spawnParams.type = Character.ECharacterType.Taratula;
        if (GameManagerScript.get().levelParams != null)
        {
            spawnParams.gearScore = GameManagerScript.get().levelParams.missionData.MissionGearScore;
        }
        spawnParams.position = CarControl.get().transform.position + CarControl.get().transform.right * 4f;
        spawnParams.position.y = 0f;
        CharacterManagerScript.get().Spawn(spawnParams);
    }
    public static DebugOptionBool s_spawnT = new DebugOptionBool("Enemy/SpawnTaratula", false, new DebugOptionBool.OnChangeBoolDelegate(SpawnT), false, null, "devuser");
}
