/*
 * Runs each entity's goals as a four-state machine kept on its GoalsComponent, one step per
 * processing pass. Active starts a goal when the stack is empty (automatic goal, then the pending
 * queue, then the default goal) and ticks the top goal; Complete calls Exit on the top goal and
 * moves to PendingTransition; PendingTransition pops that goal or pushes a staged subgoal, then
 * returns to Active. The static API lets goals and other code change that state between passes:
 * SignalCurrentGoalToExit sets Complete, SignalSubGoalTransition stages a subgoal, AddGoal queues
 * a goal and ExitActiveGoalStack unwinds the whole stack at once.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Algorithms;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Extensions;
using Carbon.Core.Log;
using Carbon.Core.Tracing;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
  /// <summary>
  /// Entity slice that processes entities with a GoalsComponent attached.
  /// </summary>
  public class GoalsProcessor : SimProcessorBase
  {
    private static readonly Name sGoalsComponentLabel;

    private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessGoalsDelegate;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GoalsProcessor()
      : base(SimProfilerCategory.Goals, nameof(GoalsProcessor))
    {
      // Storing the method group in a field converts it to a delegate once, instead of on every
      // DoProcess call.
      mProcessGoalsDelegate = ProcessGoals;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
    {
      // Only entities carrying a GoalsComponent are visited.
      entityProcess.EntitySystem.Query().HasAll<GoalsComponent>().Do(mProcessGoalsDelegate, entityProcess, consistencyRecord);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      // Paired with ShutdownPooledComponentID in OnShutdown.
      GoalsComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      GoalsComponent.ShutdownPooledComponentID();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessGoals(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
    {
      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      TickGoals(goalsComponent, entityProcess, entity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TickGoals(GoalsComponent goalsComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity)
    {
      Stack<GoalBase> goalStack = goalsComponent.ActiveGoalStack;

      // Only one case runs per call, so a goal's Exit and the pop that follows it happen on
      // separate passes.
      switch (goalsComponent.ExecutionState)
      {
        case GoalsExecutionState.Undefined:
          {
            // Start initial goal...
            goalsComponent.ExecutionState = GoalsExecutionState.Complete;
            goalsComponent.ReadyToExitIfNotLast = false;

            ExitCurrentGoalOnCompletion(goalsComponent, entityProcess, entity);
          }
          break;

        case GoalsExecutionState.Complete:
          {
            // Current goal's actions are complete...
            Assert.That(goalStack.Count >= 0);

            // If the current goal called ReadyToExit() earlier, then we'll exit it here...
            ExitCurrentGoalOnCompletion(goalsComponent, entityProcess, entity);
          }
          break;

        case GoalsExecutionState.Active:
          {
            // Let's continue on with our goal set...

            // If goal stack empty, start next behavior...
            if (goalStack.Count == 0)
            {
              // StartNextGoal pushes the goal it entered, so the block below ticks that goal in
              // the same pass it was entered.
              StartNextGoal(goalsComponent, entityProcess, entity);
            }

            // Update the currently executing behavior...
            if (goalStack.Count > 0)
            {
              GoalBase currentGoal = UpdateCurrentGoal(goalsComponent, entityProcess, entity, goalStack.Peek());

              // Only while ReadyToExitIfNotLast is set does the goal just ticked decide whether
              // ReadyToExit is raised; the flag is cleared either way.
              CheckCurrentGoalShouldExitIfNotLast(goalsComponent, entity, currentGoal);
            }
          }
          break;

        case GoalsExecutionState.PendingTransition:
          {
            // Pending goal transition to execute...
            Assert.That(goalStack.Count >= 0);

            TransitionGoals(goalsComponent, entityProcess, entity);
          }
          break;
        default:
          // Any other ExecutionState value throws.
          throw new CarbonException($"GoalsComponent is in unknown execution state: '{goalsComponent.ExecutionState}'");
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GoalBase StartNextGoal(GoalsComponent goalsComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity)
    {
      GoalBase currentGoal;

      Assert.That(goalsComponent.ActiveGoalStack.Count == 0);

      // Start next goal...
      if (goalsComponent.AutomaticGoal != null)
      {
        // AutomaticGoal is not cleared once started, so while it is set it is chosen every time
        // the stack empties and queued goals wait behind it.
        currentGoal = goalsComponent.AutomaticGoal;
        using (SimProfile.Goals_EnterAutomatic.Auto())
        {
          currentGoal.Enter(entity, entityProcess);
        }
      }
      else if (goalsComponent.PendingGoalQueue.Count > 0)
      {
        // Queued goals start in the order AddGoal enqueued them, each removed from the queue as it
        // starts.
        currentGoal = goalsComponent.PendingGoalQueue.Dequeue();
        using (SimProfile.Goals_EnterPending.Auto())
        {
          currentGoal.Enter(entity, entityProcess);
        }
      }
      else
      {
        using (SimProfile.Goals_EnterDefault.Auto())
        {
          // GoalsComponent.Reserve(AbilityOrdersAttributes) sets DefaultGoal, using NoOpGoal when
          // the attributes give none, so this last fallback is expected to be non-null.
          currentGoal = goalsComponent.DefaultGoal;
          Assert.That(currentGoal != null);
          currentGoal.Enter(entity, entityProcess);
        }
      }

      // Push the new goal...
      goalsComponent.ActiveGoalStack.Push(currentGoal);

      return currentGoal;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckCurrentGoalShouldExitIfNotLast(GoalsComponent goalsComponent, Entity<Sim> entity, GoalBase currentGoal)
    {
      if (goalsComponent.ReadyToExitIfNotLast)
      {
        if (currentGoal.ShouldExitIfNotLast(entity))
        {
          goalsComponent.ReadyToExit = true;
        }

        goalsComponent.ReadyToExitIfNotLast = false;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GoalBase UpdateCurrentGoal(GoalsComponent goalsComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity, GoalBase currentGoal)
    {
      currentGoal.Tick(entity, entityProcess);

      return currentGoal;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExitCurrentGoalOnCompletion(GoalsComponent goalsComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity)
    {
      if (goalsComponent.ActiveGoalStack.Count > 0)
      {
        // The top goal is only told to exit here, and its OnExitingCallback sees AutoExit; it
        // stays on the stack until TransitionGoals pops it on the next pass.
        goalsComponent.ActiveGoalStack.Peek().Exit(entity, entityProcess, GoalResult.AutoExit);
        goalsComponent.ExecutionState = GoalsExecutionState.PendingTransition;
      }
      else
      {
        // With nothing stacked, Active makes the next pass start a new goal.
        goalsComponent.ExecutionState = GoalsExecutionState.Active;
      }

      // Force a consistent value for ReadyToExitIfNotLast...
      goalsComponent.ReadyToExitIfNotLast = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private GoalBase TransitionGoals(GoalsComponent goalsComponent, EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> entity)
    {
      // Example: with stack [A], A calls PushSubGoal(B), so this pass keeps A, calls
      // B.EnterSubGoal, pushes B and calls B.Enter; when B later completes and its Exit has run,
      // the next pass here pops B and calls A.ExitSubGoal, leaving A on top to tick.
      Stack<GoalBase> goalStack = goalsComponent.ActiveGoalStack;
      GoalBase currentGoal = null;

      Assert.That(goalsComponent.ExecutionState == GoalsExecutionState.PendingTransition);

      // If exiting a former active goal, complete exiting the goal...
      if (goalStack.Count > 0
          && goalsComponent.PendingSubGoal == null)
      {
        // Pop the exited goal so that it isn't ticked or exited a second time.
        goalStack.Pop();
      }

      // Is there a pending goal waiting to go onto our stack?
      if (goalsComponent.PendingSubGoal != null)
      {
        // Push the goal onto the active stack...
        currentGoal = goalsComponent.PendingSubGoal;
        // EnterSubGoal runs before the push and Enter after it, so during EnterSubGoal the parent
        // is still on top of the stack.
        currentGoal.EnterSubGoal(entity, entityProcess);
        goalStack.Push(currentGoal);

        currentGoal.Enter(entity, entityProcess);

        // Cleared so the next transition pops instead of pushing again.
        goalsComponent.PendingSubGoal = null;
      }
      else if (goalStack.Count > 0)
      {
        currentGoal = goalStack.Peek();

        // The goal uncovered by the pop is told its subgoal has ended; it is not entered again.
        currentGoal.ExitSubGoal(entity, entityProcess);
      }

      // Every path ends in Active, so the next pass ticks whatever is now on top, or starts a new
      // goal if the stack emptied.
      goalsComponent.ExecutionState = GoalsExecutionState.Active;
      return currentGoal;
    }

    #region Public API

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GoalsComponent GetGoalsComponent(Entity<Sim> entity)
    {
      // Only valid for live entities.
      Assert.IsTrue(entity.Destination == EntityDestination.LiveEntities);

      return entity.GetComponent<GoalsComponent>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GoalBase GetCurrentGoal(Entity<Sim> entity)
    {
      Assert.IsTrue(entity.Destination == EntityDestination.LiveEntities);

      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      // The top of the stack is the innermost subgoal.
      return goalsComponent != null && goalsComponent.ActiveGoalStack.Count > 0 ? goalsComponent.ActiveGoalStack.Peek() : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ExitActiveGoalStack(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      Stack<GoalBase> activeGoalStack = goalsComponent.ActiveGoalStack;
      // Unwinds from the innermost subgoal outward, popping each goal before calling Exit with
      // GoalResult.Exit, so none is left for TransitionGoals to pop.
      while (activeGoalStack.Count > 0)
      {
        GoalBase goal = activeGoalStack.Pop();
        goal.Exit(entity, entityProcess, GoalResult.Exit);
      }

      // With the stack now empty, the next pass finds Complete, exits nothing and switches to
      // Active, and the pass after that starts a new goal.
      goalsComponent.ExecutionState = GoalsExecutionState.Complete;
    }

    /// <summary>
    /// Queues a goal to be started once the active goal stack is empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddGoal(Entity<Sim> entity, GoalBase goal)
    {
      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      // Entities without a GoalsComponent ignore the goal; a queued goal only starts once the
      // stack is empty and no AutomaticGoal is set.
      goalsComponent?.PendingGoalQueue.Enqueue(goal);
    }

    /// <summary>
    /// Marks the current goal as complete, so that it is exited on the next tick.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SignalCurrentGoalToExit(Entity<Sim> entity)
    {
      GoalsComponent goalsComponent = entity.GetComponent<GoalsComponent>();

      if (goalsComponent != null)
      {
        // Only the state changes here; the top goal's Exit runs on the entity's next pass.
        goalsComponent.ExecutionState = GoalsExecutionState.Complete;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SignalSubGoalTransition(Entity<Sim> entity, GoalBase subGoal)
    {
      SignalSubGoalTransition(entity, entity.GetComponent<GoalsComponent>(), subGoal);
    }

    /// <summary>
    /// Stages a subgoal to be pushed on top of the current goal on the next tick.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SignalSubGoalTransition(Entity<Sim> entity, GoalsComponent goalsComponent, GoalBase subGoal)
    {
      if (goalsComponent == null)
      {
        return;
      }

      // Only one subgoal is kept, so a second call before the next pass replaces the first.
      goalsComponent.PendingSubGoal = subGoal;
      goalsComponent.ExecutionState = GoalsExecutionState.PendingTransition;
    }

    /// <summary>
    /// Return true if otherEntity is being followed by entity (directly or indirectly)?
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEntityFollowingOther(Entity<Sim> entity, Entity<Sim> other)
    {
      // Assert entity != other
      Trace.Info("bool IsEntityFollowingOther(Entity<Sim> entity, Entity<Sim> other)");

      return false;
    }

    /// <summary>
    /// Return true if entity has at least one parent another entity
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool EntityHasFollowGoal(Entity<Sim> entity)
    {
      Trace.Info("bool EntityHasFollowGoal(Entity<Sim> entity)");

      return false;
    }

    #endregion Public API

    [MethodImpl(MethodImplOptions.NoInlining)]
    static GoalsProcessor()
    {
      sGoalsComponentLabel = new Name(nameof(GoalsComponent));
    }
  }
}
