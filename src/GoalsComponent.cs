using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
  /// <summary>
  /// Component containing the set of 'goals', and the currently executing goal.
  /// Processed by GoalsProcessor. There can only be 0 or 1 active goal at any one time, but multiple
  /// pending goals may be queued.
  /// </summary>
  public class GoalsComponent : PooledComponentBase<Sim, GoalsComponent>
  {
    /// <summary>
    /// These are only initial capacities. The stack and queue grow past them.
    /// </summary>
    public const int kExpectedGoalStackCount = 5;
    public const int kExpectedGoalQueueCount = 1;

    /// <summary>
    /// First goal on the stack is the primary goal. Second goal on the stack is a subgoal, and so on.
    /// </summary>
    public readonly Stack<GoalBase> ActiveGoalStack;

    /// <summary>
    /// Pending goals are goals waiting to go into our ActiveGoalStack.
    /// </summary>
    public readonly Queue<GoalBase> PendingGoalQueue;

    /// <summary>
    /// The default goal initiated when no explicit goals provided (or
    /// provided goals haven't been completed).
    /// </summary>
    public GoalBase DefaultGoal;

    /// <summary>
    /// A contained goal that should only be invoked when healthy and ready.
    /// </summary>
    public GoalBase AutomaticGoal;

    /// <summary>
    /// Subgoal waiting to be pushed onto the active goal stack on the next transition.
    /// Set to null after it's handled.
    /// </summary>
    public GoalBase PendingSubGoal;

    /// <summary>
    /// Goals can set this flag to signal that instead of kicking to
    /// the pending queue, they should exit the goal stack and allow
    /// the end user to handle goal prioritization.
    /// </summary>
    public bool ReadyToExit;

    public GoalsExecutionState ExecutionState;

    public bool ReadyToExitIfNotLast;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GoalsComponent Reserve(AbilityOrdersAttributes abilityOrdersAttributes)
    {
      GoalsComponent goalsComponent = Reserve();

      // The entity falls back to the attributes' default goal whenever it has no other orders;
      // without one it does nothing.
      GoalProvider defaultGoalProvider = abilityOrdersAttributes.DefaultGoal?.Resolved;
      goalsComponent.DefaultGoal = defaultGoalProvider != null ? defaultGoalProvider.GetGoal() : NoOpGoal.Instance;

      return goalsComponent;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetChecksum()
    {
      int cs = 0;

      // Each count is added plus 1, so an empty collection still contributes. Example: two active
      // goals with checksums 10 and 20 give 3 + 10 + 20 = 33. An empty queue then gives 33 * 23 +
      // 1 = 760. Overflow wraps under default unchecked arithmetic.
      cs = (cs * 23) + (ActiveGoalStack.Count + 1);

      foreach (GoalBase goal in ActiveGoalStack)
      {
        // Goal checksums are summed, so order within the collection does not change the result. A
        // null entry adds a fixed constant.
        cs += (goal != null) ? goal.GetChecksum() : 1234;
      }

      cs = (cs * 23) + (PendingGoalQueue.Count + 1);

      foreach (GoalBase goal in PendingGoalQueue)
      {
        cs += (goal != null) ? goal.GetChecksum() : 4321;
      }

      return cs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
      // Every field returns to its initial value, so a reused instance restarts at Undefined.
      // TickGoals treats Undefined as a fresh start.
      ActiveGoalStack.ReleaseAndClear();
      PendingGoalQueue.ReleaseAndClear();
      DefaultGoal = null;
      AutomaticGoal = null;
      PendingSubGoal = null;
      ReadyToExit = false;
      ExecutionState = GoalsExecutionState.Undefined;
      ReadyToExitIfNotLast = false;
    }

    // constructor...
    public GoalsComponent()
    {
      ActiveGoalStack = new Stack<GoalBase>(kExpectedGoalStackCount);
      PendingGoalQueue = new Queue<GoalBase>(kExpectedGoalQueueCount);
      DefaultGoal = null;
    }
  }
}
