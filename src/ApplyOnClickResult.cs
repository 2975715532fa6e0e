/*
 * Grants a stacking, timed effect on clicks. RunResult stores the participant and hooks the game's
 * click event, and UndoResult unhooks it. Each click applies a fresh clone of the effect through
 * EffectManager, up to m_maxStacks, and restarts the countdown. The world tick counts down and, at
 * zero, removes all stacks together.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Platform;
using Platform.Utility;

public class ApplyOnClickResult : ClickerEffects.ClickerResult
{
  EventParticipant m_participant;

  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public ClickerEffects.ClickerEffect m_effectToApply = new ClickerEffects.ClickerEffect();

  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public int m_maxStacks;

  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public float m_duration;

  private float m_timeRemaining;

  private List<ClickerEffects.ClickerEffect> m_stacks = new List<ClickerEffects.ClickerEffect>();

  public override Result Clone()
  {
    ApplyOnClickResult clone = new ApplyOnClickResult();
    clone.m_effectToApply = m_effectToApply.Clone();
    clone.m_maxStacks = m_maxStacks;
    clone.m_duration = m_duration;
    return clone; 
  }

  public override bool RunResult(EventParticipant a_participant)
  {
    m_participant = a_participant;
    
    Game.instance.OnClickEvent += OnClick;

    return true;
  }

  public override bool UndoResult()
  {
    Game.instance.OnClickEvent -= OnClick;

    return true;
  }

  void OnClick()
  {
    // With m_maxStacks 0, nothing is ever added and no tick is hooked. The tick is hooked only on
    // the first stack, so it runs just while stacks exist.
    if(m_stacks.Count < m_maxStacks)
    {
      if(m_stacks.Count == 0)
      {
        Game.instance.OnTickWorldEvent += TickWorldHandler;
      }

      ClickerEffects.ClickerEffect clone = m_effectToApply.Clone();
      Singleton<EffectManager>.Instance().ApplyEffect(m_participant, clone, false);

      m_stacks.Add(clone);
    }

    // Reset even at the cap: with m_maxStacks 3 and m_duration 5, a fourth click adds nothing but
    // keeps all three stacks for five more seconds.
    m_timeRemaining = m_duration;
  }

  private void TickWorldHandler(float a_deltaTime)
  {
    m_timeRemaining -= a_deltaTime;

    if(m_timeRemaining <= 0.0f)
    {
      foreach(ClickerEffects.ClickerEffect effect in m_stacks)
      {
        Singleton<EffectManager>.Instance().RemoveEffect(effect);
      }

      m_stacks.Clear();

      // Unhooked here, so the next first click hooks it again.
      Game.instance.OnTickWorldEvent -= TickWorldHandler;
    }
  }
}
