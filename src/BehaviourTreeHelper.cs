/*
 * Builds behaviour tree components for AI entities. Initialize stores the requirement validator,
 * entity process, tree provider and team map in static fields and, when the process has an entity
 * system, also in a per-simulation entry keyed by that system. AddBehaviourTreeComponent uses the
 * entity's simulation entry and falls back to the statics. Shutdown(process) drops that
 * simulation's entry and points the statics at a remaining one, or clears them when none is left.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
  public class BehaviourTreeHelper
  {
    /// <summary>
    /// The values from the latest Initialize call; used when an entity's simulation has no entry,
    /// and by Library.
    /// </summary>
    private static SimRequirementValidator sRequirementValidator;
    private static EntityProcess<Sim, SimCreationPayload> sEntityProcess;
    private static BehaviourTreeProviderService<AIContext> sBehaviourTreeProvider;
    private static TeamMap sTeamMap;

    /// <summary>
    /// What Initialize was given, kept per simulation (by its entity system): two simulations in
    /// one process each give their entities their own validator, process, trees and team map.
    /// </summary>
    private sealed class SimulationState
    {
      public SimRequirementValidator RequirementValidator;
      public EntityProcess<Sim, SimCreationPayload> EntityProcess;
      public BehaviourTreeProviderService<AIContext> BehaviourTreeProvider;
      public TeamMap TeamMap;
    }

    /// <summary>
    /// Keyed by entity system; every access locks it.
    /// </summary>
    private static readonly Dictionary<object, SimulationState> sSimulationStates = new Dictionary<object, SimulationState>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize(SimRequirementValidator requirementValidator,
      EntityProcess<Sim, SimCreationPayload> entityProcess, BehaviourTreeProviderService<AIContext> btProvider,
      TeamMap teamMap)
    {
      sRequirementValidator = requirementValidator;
      sEntityProcess = entityProcess;
      sBehaviourTreeProvider = btProvider;
      sTeamMap = teamMap;

      // Without a process or entity system, only the statics are updated.
      if (entityProcess?.EntitySystem != null)
      {
        lock (sSimulationStates)
        {
          sSimulationStates[entityProcess.EntitySystem] = new SimulationState
          {
            RequirementValidator = requirementValidator,
            EntityProcess = entityProcess,
            BehaviourTreeProvider = btProvider,
            TeamMap = teamMap,
          };
        }
      }
    }

    /// <summary>
    /// The default trees, found among those the provider built.
    /// </summary>
    public static BehaviourTreeLibrary<AIContext> Library
    {
      // A new library on each read; it gets an attribute database only when the current process is
      // a SimulationBase.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return new BehaviourTreeLibrary<AIContext>(sBehaviourTreeProvider, sEntityProcess is SimulationBase simulation ? simulation.AttributeDB : null); }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Shutdown()
    {
      sRequirementValidator = null;
      sEntityProcess = null;
      sBehaviourTreeProvider = null;
    }

    /// <summary>
    /// Ends what the simulation of this process gave; the static state ends with the last
    /// simulation, and until then holds another simulation's.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Shutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      lock (sSimulationStates)
      {
        if (entityProcess?.EntitySystem != null)
        {
          sSimulationStates.Remove(entityProcess.EntitySystem);
        }
        // The first remaining entry the enumeration yields becomes the current state and the
        // method returns at once; with none left, the statics are cleared.
        foreach (SimulationState remaining in sSimulationStates.Values)
        {
          Initialize(remaining.RequirementValidator, remaining.EntityProcess, remaining.BehaviourTreeProvider, remaining.TeamMap);
          return;
        }
      }
      Shutdown();
    }

    /// <summary>
    /// What the entity's simulation gave Initialize (none registered: the static state).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static SimulationState StateOf(Entity<Sim> entity)
    {
      // Looked up by the entity's Process; without an entry, a fresh state built from the statics
      // is returned.
      object system = entity.Process;
      lock (sSimulationStates)
      {
        if (system != null && sSimulationStates.TryGetValue(system, out SimulationState state))
        {
          return state;
        }
      }
      return new SimulationState
      {
        RequirementValidator = sRequirementValidator,
        EntityProcess = sEntityProcess,
        BehaviourTreeProvider = sBehaviourTreeProvider,
        TeamMap = sTeamMap,
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddBehaviourTreeComponent(Entity<Sim> entity, AIBehaviourTreeAttributes btAttributes)
    {
      // An entity that already has a tree component keeps it, so the first tree attached wins.
      if (entity.HasComponent<BehaviourTreeComponent<AIContext>>())
      {
        return;
      }

      BehaviourTreeComponent<AIContext> aiBehaviourTreeComponent = entity.AddComponent<BehaviourTreeComponent<AIContext>>();
      SimulationState simulation = StateOf(entity);
      
      AIContext aiContext = new AIContext(entity, simulation.TeamMap);
      aiContext.RequirementValidator = simulation.RequirementValidator;
      aiContext.EntityProcess = simulation.EntityProcess;

      // The tree is the provider's entry at the attributes' numeric value, and the same attributes
      // are recorded on the context's group.
      aiBehaviourTreeComponent.BehaviourTree = simulation.BehaviourTreeProvider[(uint) btAttributes];
      aiBehaviourTreeComponent.Context = aiContext;

      aiContext.AIGroup.BehaviourTreeAttributes = btAttributes;
      
      // The new tree owner is announced with a Created event that names no member.
      simulation.RequirementValidator.AssertSend(AIGroupEvent.GetEvent(AIGroupEvent.EventType.Created, entity, default));
    }
  }
}
