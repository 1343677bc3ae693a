/*
 * Keeps the expiry times of stacked status applications. The overall expiry is the largest entry,
 * or 0 when the stack is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORDEVEX
{
  public class StatusStackability
  {
    public List<float> expiryTimeStack = new List<float>();
    public bool IsEmpty => expiryTimeStack.Count == 0;

    public float ExpiryTime()
    {
      if(expiryTimeStack.Count == 0)
      {
        return 0f;
      }
      return expiryTimeStack.Max();
    }

    /// <summary>
    /// Counts entries strictly after combatTime: for [3, 7, 10] at time 7 the result is 1.
    /// </summary>
    public int ValidCount(float combatTime)
    {
      return expiryTimeStack.Count((x) => x > combatTime);
    }

    /// <summary>
    /// Virtual, so a subclass can change how entries are stacked.
    /// </summary>
    public virtual void Stack(float expiryTime)
    {
      expiryTimeStack.Add(expiryTime);
    }

    public virtual void ApplyStackability(CombatStatModifiers combatStatModifiers, float combatTime)
    {
      
    }

  }
}
