/*
 * Tracks when a timed status ends in two ways. The simple form stores one time and invokes its
 * removal callback on Release. The stackable form delegates to a StatusStackability: reading the
 * time gives the latest expiry, and writing it pushes a new entry.
 */
using System;

namespace NORDEVEX
{
  public abstract class ExpirableStatusBase
  {
    public TimedStatus status;
    public abstract float ExpiryTime { get; set; }
    public virtual void Release() {}
  }

  public class SimpleExpirableStatus : ExpirableStatusBase
  {
    private float _expiryTime;

    public override float ExpiryTime{
      get { return _expiryTime;}
      set { _expiryTime = value; }
    }

    public event Action OnRemove;

    public SimpleExpirableStatus(TimedStatus status, float expiryTime, Action onRemove)
    {
      this.status = status;
      this._expiryTime = expiryTime;
      this.OnRemove = onRemove;
    }

    public override void Release()
    {
      OnRemove?.Invoke();
    }
  }

  public class StackableExpirableStatus : ExpirableStatusBase
  {
    public StatusStackability stackability;

    /// <summary>
    /// Setting adds rather than replaces: assigning 5 and then 8 leaves the stack [5, 8], and
    /// reading returns 8.
    /// </summary>
    public override float ExpiryTime
    {
      get { return stackability.ExpiryTime(); }
      set { stackability.Stack(value); }
    }

    public StackableExpirableStatus(TimedStatus status, StatusStackability stackability)
    {
      this.status = status;
      this.stackability = stackability;
    }
  }
}
