/*
 * Base for goals: subclasses report completion; UpdateCount does nothing unless overridden.
 */
using UnityEngine;

public abstract class Match3_TaskBase : MonoBehaviour
{
  public abstract bool IsDone();
  
  public virtual void UpdateCount()
  {}
}
