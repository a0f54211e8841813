using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
  /// <summary>
  /// Static state set by Initialize; AddBehaviourTreeComponent reads the provider, team map and
  /// validator from it.
  /// </summary>
  public class BehaviourTreeHelper
  {
    private static SimRequirementValidator sRequirementValidator;
    private static EntityProcess<Sim, SimCreationPayload> sEntityProcess;
    private static BehaviourTreeProviderService<AIContext> sBehaviourTreeProvider;
    private static TeamMap sTeamMap;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize(SimRequirementValidator requirementValidator,
      EntityProcess<Sim, SimCreationPayload> entityProcess, BehaviourTreeProviderService<AIContext> btProvider,
      TeamMap teamMap)
    {
      sRequirementValidator = requirementValidator;
      sEntityProcess = entityProcess;
      sBehaviourTreeProvider = btProvider;
      sTeamMap = teamMap;
    }

    /// <summary>
    /// The default trees, found among those the provider built.
    /// </summary>
    public static BehaviourTreeLibrary<AIContext> Library
    {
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddBehaviourTreeComponent(Entity<Sim> entity, AIBehaviourTreeAttributes btAttributes)
    {
      // An entity that already has a tree keeps it, and no Created event is sent.
      if (entity.HasComponent<BehaviourTreeComponent<AIContext>>())
      {
        return;
      }

      BehaviourTreeComponent<AIContext> aiBehaviourTreeComponent = entity.AddComponent<BehaviourTreeComponent<AIContext>>();
      
      AIContext aiContext = new AIContext(entity, sTeamMap);
      aiContext.RequirementValidator = sRequirementValidator;
      aiContext.EntityProcess = sEntityProcess;

      aiBehaviourTreeComponent.BehaviourTree = sBehaviourTreeProvider[(uint) btAttributes];
      aiBehaviourTreeComponent.Context = aiContext;

      // Stored on the context so SetGroupBehaviourTree can report the previous tree.
      aiContext.AIGroup.BehaviourTreeAttributes = btAttributes;
      
      sRequirementValidator.AssertSend(AIGroupEvent.GetEvent(AIGroupEvent.EventType.Created, entity, default));
    }
  }
}
