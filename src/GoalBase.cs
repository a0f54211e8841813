using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
  /// <summary>
  /// Base class for a 'goal' to be stack-processed by a GoalsProcessor component.
  /// A goal's Enter() method is called when a goal is entered.
  /// A goal's Tick() method is called repeatedly, until the goal calls Exit().
  /// </summary>
  public abstract class GoalBase
  {
    /// <summary>
    /// Invoked when this goal is exiting, with the result of the exit (for example after
    /// <see cref="GoalsProcessor.SignalCurrentGoalToExit(Entity{Sim})"/>).
    /// </summary>
    public System.Action<Entity<Sim>, GoalResult> OnExitingCallback;

    /// <summary>
    /// Tick() is repeatedly called while the goal is active, until the goal calls Exit().
    /// </summary>
    public abstract void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess);

    /// <summary>
    /// Called just before the goal begins executing.
    /// </summary>
    public abstract void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess);

    /// <summary>
    /// For debugging and tracing purposes...
    /// </summary>
    public abstract int GetChecksum();

    /// <summary>
    /// Called when goal is exiting. Do not override. Instead override OnExit()
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Exit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, GoalResult result)
    {
      // The callback runs before OnExit, so it sees the goal's state before any cleanup that an
      // override does there.
      OnExitingCallback?.Invoke(entity, result);
      OnExit(entity, entityProcess);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnExit(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Shutdown()
    {
    }

    /// <summary>
    /// Called on a subgoal before it is pushed onto the goal stack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void EnterSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
    }

    /// <summary>
    /// Called on a goal when the subgoal above it has been popped off the goal stack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ExitSubGoal(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
    }

    /// <summary>
    /// Return true if we should exit when no longer at top of goal stack.
    /// NOTE: Only applies while ReadyToExitIfNotLast is set on the goals component.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool ShouldExitIfNotLast(Entity<Sim> entity)
    {
      // By default a goal agrees to exit when ReadyToExitIfNotLast is checked. Override and return
      // false to keep a goal running.
      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void PushSubGoal(Entity<Sim> entity, GoalBase subGoal)
    {
      // This only stages the subgoal. It is pushed and entered by the next tick's transition,
      // after the current Tick has returned.
      GoalsProcessor.SignalSubGoalTransition(entity, subGoal);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SignalReadyToExit(Entity<Sim> entity)
    {
      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      AssertIsNotSubGoal(entity);

      // Does nothing for an entity without a goals component.
      if (goalsComponent != null)
      {
        goalsComponent.ReadyToExit = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected bool IsSubGoal(GoalsComponent goalsComponent)
    {
      // The primary goal sits at the bottom of the stack, so any count above 1 means this goal
      // runs on top of another.
      return goalsComponent.ActiveGoalStack.Count > 1;
    }

    /// <summary>
    /// Calls to this method are omitted entirely unless DEBUG is defined.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [System.Diagnostics.Conditional("DEBUG")]
    protected void AssertIsNotSubGoal(Entity<Sim> entity)
    {
    }
  }
}
