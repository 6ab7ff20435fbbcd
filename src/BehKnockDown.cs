/*
 * On entering the knock-down behavior, plays a death animation and, while destroyWhenAnimDone is
 * set, removes the character once that animation finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehKnockDown : BehBase {
  public bool destroyWhenAnimDone = true;
	public override void OnEnter(BehBase last, System.Object obj)
	{
		base.OnEnter(last, obj);
    // Falls back to this plain name when no clip name contains it; otherwise one matching clip is
    // picked at random, e.g. three matches give each a one-in-three chance.
    string dieAnim = "die";
    if (m_character.m_animations)
    {
      List<string> dieAnims = new List<string>();
      foreach (AnimationState state in m_character.m_animations)
      {
        if (state.clip.name.Contains(dieAnim))
        {
          dieAnims.Add(state.clip.name);
        }
      }
      if (dieAnims.Count > 0)
      {
        dieAnim = dieAnims[Random.Range(0, dieAnims.Count)];
      }
      AnimationState ans = m_character.PlayAnim(dieAnim, new MathUtil.TriBool(false), 0.1f);
      if (ans == null)
      {
        (zombieBase as ZombieBase).Splatter(null, Vector3.zero);
      }
    }
    else if (m_character.flipBookAnimPlayer.HasAnim("die"))
    {
      m_character.PlayAnim("die", new MathUtil.TriBool(false), 0.1f);
    }
	}

	void Update()
	{
    if (destroyWhenAnimDone && m_character.IsAnimDone())
      m_character.DestroyCharacter();
  }

}
