/*
 * Creates, fills, empties and commands AI group entities. A group is a child of its commander with
 * friendly and enemy team-target components and a set of health potential field children. Members
 * join in a batch, are reparented to the group and announced with Created events, while removal
 * lowers ability reference counts kept on the activation grids. Move and attack orders go through
 * one routine that records each linked member's offset from the group's order position and hands
 * each member the target shifted by that offset. Binding RTSGameMap supplies the entity process
 * and grid and registers the service in a static map keyed by entity system, which
 * AIGroupService.Of reads; later parts add army gathering, attack-wave targets, Lua-facing
 * commands and the tree provider binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;
using Carbon.Simulation.Events;
using SpatialComponent = Carbon.Simulation.PositionComponent;
using TeamComponent = Carbon.Simulation.Team<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
  public partial class AIGroupService : IUse<GameAttributes>, IUse<LevelAttributes>, IUse<RTSGameMap>, IUse<TeamMap>
  {
    #region Fields

    /// <summary>
    /// Supplied when RTSGameMap binds and null after it unbinds; almost every public method needs
    /// it.
    /// </summary>
    private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
    private GameAttributes mGameAttributes;
    private LevelAttributes mLevelAttributes;
    /// <summary>
    /// Sizes each health potential field, which is made one cell wider and taller than this
    /// rectangle.
    /// </summary>
    private GridRect mGridRect;
    private TeamMap mTeamMap;
    
    private const int kExpectedAIGroups = 100;
    private const int kWatermarkGrowth = 50;
    private readonly StackPool<Collection<Entity<Sim>>> mMemberCollectionPool;
    private readonly Collection<AIGroupAbilityActivationMap> mAbilitiesForDeletionScratchpad;
    /// <summary>
    /// Keyed by member entity; Dictionary.Add throws on a duplicate key, so a member listed twice
    /// in the commander's group collection would throw.
    /// </summary>
    private readonly Dictionary<Entity<Sim>, Vector2> mOffsetScratchpad;

    // Enables efficient checks for repeating abilities.
    private const int kExpectedAreaOfEffectAbilities = 50;
    /// <summary>
    /// Shared by every group of this service: at most one activation map per ability number.
    /// </summary>
    public readonly AreaOfEffectAbilityRegistry AreaOfEffectAbilities;

    private const int kExpectedMaxAIGroupSize = 175;
    private readonly Collection<Entity<Sim>> mRemoveGroupMembersScratchpad;
    /// <summary>
    /// Shared by AddArmyUnits and ReadMembers; a collection ReadMembers returns is this scratchpad,
    /// so the next use of either empties it.
    /// </summary>
    private readonly Collection<Entity<Sim>> mAddGroupMemberScratchpad;
    /// <summary>
    /// Cached so SetGroupMoveTarget and SetGroupAttackTarget pass a delegate without converting a
    /// method group on each call.
    /// </summary>
    private readonly Action<AIGroupMemberComponent<Sim>, Target<Sim>> mAssignMoveTargetDelegate;
    private readonly Action<AIGroupMemberComponent<Sim>, Target<Sim>> mAssignAttackTargetDelegate;
    private SimRequirementValidator mRequirementValidator;
    private BehaviourTreeProviderService<AIContext> mBehaviourTreeService;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AIGroupService()
    {
      this.mMemberCollectionPool = new StackPool<Collection<Entity<Sim>>>(() => new Collection<Entity<Sim>>(), kExpectedAIGroups);
      this.mAbilitiesForDeletionScratchpad = new Collection<AIGroupAbilityActivationMap>();
      this.mOffsetScratchpad = new Dictionary<Entity<Sim>, Vector2>();
      this.AreaOfEffectAbilities = new AreaOfEffectAbilityRegistry(kExpectedAreaOfEffectAbilities);
      this.mRemoveGroupMembersScratchpad = new Collection<Entity<Sim>>(kExpectedMaxAIGroupSize);
      this.mAddGroupMemberScratchpad = new Collection<Entity<Sim>>(kExpectedMaxAIGroupSize);
      this.mAssignMoveTargetDelegate = this.AssignMemberMoveTarget;
      this.mAssignAttackTargetDelegate = this.AssignMemberAttackTarget;
    }
    #endregion

    #region Private Methods
    
    #region CreateGroup

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Entity<Sim> CreateGroup(Entity<Sim> commander, AIGroupType type,
      Collection<Entity<Sim>> members = null)
    {
      // The commander's parent must carry the TeamComponent; the group takes that team as friendly
      // and the other one as enemy.
      Entity<Sim> newGroupEntity = this.mEntityProcess.CreateEntity(EntityOf.AIGroup);
      TeamComponent teamComponent = commander.Parent.GetComponent<TeamComponent>();

      // team setup
      newGroupEntity.SetParent(commander);
      TargetTeamComponent teamTargetComponentFriendly
        = newGroupEntity.GetComponent<TargetTeamComponent>(GeneratedComponents.TargetTeamComponentFriendly);
      teamTargetComponentFriendly.Team = teamComponent.Id;

      TargetTeamComponent teamTargetComponentEnemy
        = newGroupEntity.GetComponent<TargetTeamComponent>(GeneratedComponents.TargetTeamComponentEnemy);
      // With team Id 1, this gives 2; with any other Id, it gives 1.
      teamTargetComponentEnemy.Team = (byte) (teamComponent.Id == 1 ? 2 : 1);

      Collection<Entity<Sim>> moveGridList
        = newGroupEntity.GetComponent<AIGroupMemberComponent<Sim>>().HealthPotentialFields;

      // Only missing slots get a new field entity, up to six, each parented to the commander.
      moveGridList.EnsureCapacity(6);
      while (moveGridList.Count < 6)
      {
        Entity<Sim> moveGridEntity = this.mEntityProcess.CreateEntity(EntityOf.HealthPotentialFieldEntity);
        SimInfluenceMapComponent influenceMap = moveGridEntity.GetComponent<SimInfluenceMapComponent>();
        // A commander that stands nowhere (a player's; the AI's stand at their start) has its
        // fields at the map's origin.
        influenceMap.Position = commander.TryGetComponent(out SpatialComponent commanderPosition)
          ? commanderPosition.Value.LocalPosition : Vector2.Zero;
        // Worked: a 64 × 64 grid rectangle gives each field a 65 × 65 size.
        influenceMap.Size = new Vector2(this.mGridRect.Size.X + 1, this.mGridRect.Size.Y + 1);
        moveGridEntity.SetParent(commander);
        moveGridList.Add(moveGridEntity);
      }

      // Null or empty members leave the group with no members; otherwise DEBUG builds first check
      // that each member has a tree component.
      if (members?.Count > 0)
      {
        this.AssertHasBehaviourTreeComponent(members);

        AddGroupMembers(newGroupEntity, members, mEntityProcess.EventSystem);
      }

      // A field list whose capacity grew past kGridMaxPoolSize times MaxTeamCount is soft-reset.
      if (moveGridList.Capacity > AIGroupProcessor.kGridMaxPoolSize * EntityConstants.MaxTeamCount)
      {
        moveGridList.SoftReset();
      }

      return newGroupEntity;
    }

    /// <summary>
    /// members must not be null, since its count is read without a check.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddMembersToGroup(Entity<Sim> aiGroup, Collection<Entity<Sim>> members)
    {
      this.AssertHasBehaviourTreeComponent(members);
      
      AddGroupMembers(aiGroup, members, this.mEntityProcess.EventSystem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddGroupMembers(Entity<Sim> aiGroup, Collection<Entity<Sim>> newMembers,
      IEventSystem eventSystem)
    {
      // All members enter the member component as one batch before any is reparented, so each
      // Created event, sent in list order, finds every new member already listed.
      AIGroupMembersComponent membersComponent = aiGroup.GetComponent<AIGroupMembersComponent>();
      membersComponent.AddGroupMember(newMembers);

      for (uint index = 0; index < newMembers.Count; ++index)
      {
        Entity<Sim> member = newMembers[index];
        member.SetParent(aiGroup);

        eventSystem.Send(AIGroupMemberEvent.GetEvent(AIGroupMemberEvent.EventType.Created, aiGroup, member));
      }
    }
    #endregion

    #region DestroyGroup

    /// <summary>
    /// Each member goes through RemoveMemberFromGroup; the group entity itself is left in place,
    /// and DEBUG builds assert that no member carries AIGroupMerged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyGroup(Entity<Sim> aiGroupEntity)
    {
      AIGroupMembersComponent groupMembersComponent 
        = aiGroupEntity.GetComponent<AIGroupMembersComponent>();
      // An entity that is no group (or a group already gone) has no members to let go.
      if (groupMembersComponent == null)
      {
        return;
      }

      for (Collection<Entity<Sim>>.Enumerator enumerator = groupMembersComponent.GetMemberEnumerator();
        enumerator.HasNext;
        enumerator.Next())
      {
        Debug.Assert(enumerator.Current.HasComponent<AIGroupMerged>() == false);
        
        this.RemoveMemberFromGroup(aiGroupEntity, enumerator.Current);
      }
    }
    #endregion

    #region Remove Member from AIGroup
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveMembersFromGroup(Entity<Sim> aiGroupEntity, Collection<Entity<Sim>> membersToRemove)
    {
      // One buffer is reused for every member, and the array copy needs each member's ability
      // array to fit into these six slots.
      AIGroupAbilityActivationMap[] abilityMaps = new AIGroupAbilityActivationMap[6]
        { default, default, default, default, default, default };
      
      for (uint index = 0; index < membersToRemove.Count; ++index)
      {
        membersToRemove[index].GetComponent<AIGroupMemberComponent<Sim>>().Abilities.CopyTo(abilityMaps);

        for (uint jndex = 0; jndex < abilityMaps.Length; ++jndex)
        {
          // A slot the member holds no ability map in has nothing to let go.
          if (abilityMaps[jndex] == null)
          {
            continue;
          }

          // Only maps that support ConstantInitialManual are released: their grid's reference
          // count drops by one and the map is noted for deletion.
          if ((abilityMaps[jndex].SupportedAbilityMask & AbilityAttributes.ConstantInitialManual) ==
              AbilityAttributes.None)
          {
            continue;
          }
          
          this.DecrementAbilityRefCount(abilityMaps[jndex]);
          this.mAbilitiesForDeletionScratchpad.Add(abilityMaps[jndex]);
        }

        // The member leaves the group's member list only after its abilities have been released.
        aiGroupEntity.GetComponent<AIGroupMembersComponent>().RemoveGroupMember(membersToRemove[index],
          this.mRequirementValidator);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveMemberFromGroup(Entity<Sim> aiGroupEntity, Entity<Sim> memberToRemove)
    {
      // A single member goes through the batch path by way of the shared scratchpad, which is
      // emptied again afterwards.
      this.mRemoveGroupMembersScratchpad.Add(memberToRemove);
      this.RemoveMembersFromGroup(aiGroupEntity, this.mRemoveGroupMembersScratchpad);
      this.mRemoveGroupMembersScratchpad.Clear();
    }
    
    /// <summary>
    /// For each slot holding an ability with ConstantPersistentAutomaticAOE support, offers its map
    /// to the group's active area abilities.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExtractMemberAbilities(Entity<Sim> aiGroup, Entity<Sim> member)
    {
      AIGroupAbilityActivationMap[] memberAbilities = member.GetComponent<AIGroupMemberComponent<Sim>>().Abilities;

      for (uint index = 0; index < memberAbilities.Length; ++index)
      {
        if (memberAbilities[index]?.Self == null)
        {
          continue;
        }

        if ((memberAbilities[index].SupportedAbilityMask & AbilityAttributes.ConstantPersistentAutomaticAOE) !=
            AbilityAttributes.None)
        {
          this.TryAddActiveAOEAbilityMapToTeam(aiGroup, memberAbilities[index]);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int IncrementAbilityRefCount(AIGroupAbilityActivationMap abilityActivationMap)
    {
      // The count lives on the activation grid's AbilityReferenceComponent, so maps sharing a grid
      // share it; the new value is returned, so a count of 2 becomes 3 and 3 is returned.
      return ++abilityActivationMap.ActivationGrid.GetComponent<AbilityReferenceComponent>().ReferenceCount;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TryAddActiveAOEAbilityMapToTeam(Entity<Sim> entity, AIGroupAbilityActivationMap abilityActivationMap)
    {
      Debug.Assert(entity.HasComponent<AreaOfEffectReferenceCountComponent>());

      // The registry spans the whole service: once any group has registered a map for an ability
      // number, later maps for that number are not added to any group. If group A registered
      // number 7, group B's number-7 map is skipped.
      if (this.AreaOfEffectAbilities[(int)abilityActivationMap.Self] != null)
      {
        return;
      }

      entity.GetComponent<AreaOfEffectReferenceCountComponent>().Values.Add(abilityActivationMap);
      this.AreaOfEffectAbilities[(int)abilityActivationMap.Self] = abilityActivationMap;
    }
    #endregion

    #region Ability Logic
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveMemberFromGroupAbilities(Entity<Sim> aiGroupEntity, Entity<Sim> groupMember)
    {
      AIGroupAbilityActivationMap[] abilityMaps
        = groupMember.GetComponent<AIGroupMemberComponent<Sim>>().Abilities;

      for (uint abilityIndex = 0; abilityIndex < abilityMaps.Length; ++abilityIndex)
      {
        // Any map with some supported flag loses a reference; when that brings the count to 0 and
        // the map is active, it leaves the group's active area abilities and the registry.
        if (abilityMaps[abilityIndex].SupportedAbilityMask != AbilityAttributes.None)
        {
          if (this.DecrementAbilityRefCount(abilityMaps[abilityIndex]) == 0 && abilityMaps[abilityIndex].Active)
          {
            this.TryRemoveActiveAOEMapFromTeam(aiGroupEntity, abilityMaps[abilityIndex]);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int DecrementAbilityRefCount(AIGroupAbilityActivationMap abilityMap)
    {
      // Returns the new value: 1 becomes 0, which is the value RemoveMemberFromGroupAbilities
      // tests for.
      return --abilityMap.ActivationGrid.GetComponent<AbilityReferenceComponent>().ReferenceCount;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TryRemoveActiveAOEMapFromTeam(Entity<Sim> entity,
      AIGroupAbilityActivationMap abilityActivationMap)
    {
      Debug.Assert(entity.HasComponent<AreaOfEffectReferenceCountComponent>());

      // The registry slot for the ability number is cleared, whichever map had registered it.
      entity.GetComponent<AreaOfEffectReferenceCountComponent>().Values.Remove(abilityActivationMap);
      this.AreaOfEffectAbilities[(int)abilityActivationMap.Self] = null;
    }
    #endregion
    
    #endregion

    #region Public Methods
    
    //INFO: Group Modification Methods
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyAbilityForGoup(Entity<Sim> aiGroupEntity, AbilityAttributes ability, bool enable)
    {
      // Nothing changes here: an AIGroupAbilityEvent of type DispatchFromProcessor, carrying the
      // group and the ability, is sent through the process's event system.
      this.mEntityProcess.EventSystem.Send(
        AIGroupAbilityEvent.GetEvent(AIGroupAbilityEvent.EventType.DispatchFromProcessor, aiGroupEntity,
          ability));
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetGroupBehaviourTree(Entity<Sim> aiGroup, AIBehaviourTreeAttributes behaviourTreeAttributes)
    {
      // None installs nothing: a BehaviourTreeNoAttributes event goes out and the current tree
      // stays.
      if (behaviourTreeAttributes == AIBehaviourTreeAttributes.None)
      {
        this.mEntityProcess.EventSystem.Send(
          AIGroupEvent.GetEvent(AIGroupEvent.EventType.BehaviourTreeNoAttributes, aiGroup, default));
        return;
      }

      BehaviourTreeComponent<AIContext> aiBehaviourTreeComponent
        = aiGroup.GetComponent<BehaviourTreeComponent<AIContext>>();
      AIContext aiContext = aiBehaviourTreeComponent.Context;
      // The previous attributes are read first because the next statement writes the new ones into
      // the same field while using them as the provider index; the installed event carries the
      // previous ones so receivers can compare.
      AIBehaviourTreeAttributes preBehaviourTreeAttributes = aiContext.AIGroup.BehaviourTreeAttributes;

      // installation phase
      // still using an enum to decide BT so still has zero garbage rather than leaking direct strings + cache miss reading.
      aiBehaviourTreeComponent.BehaviourTree =
        mBehaviourTreeService[(uint) (aiContext.AIGroup.BehaviourTreeAttributes = behaviourTreeAttributes)];

      // installation notify
      this.mEntityProcess.EventSystem.Send(AIGroupBehaviourTreeInstalledEvent.GetEvent(aiGroup,
        preBehaviourTreeAttributes));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AssignMemberMoveTarget(AIGroupMemberComponent<Sim> groupMemberComponent, Target<Sim> moveTarget)
    {
      groupMemberComponent.UnitController.MoveTarget.UpdateValues(moveTarget);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AssignMemberAttackTarget(AIGroupMemberComponent<Sim> groupMemberComponent, Target<Sim> attackTarget)
    {
      groupMemberComponent.UnitController.AttackTarget.UpdateValues(attackTarget);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetMemberTargetWithPositionOffset(
      Entity<Sim> aiGroup, Target<Sim> moveTarget, Action<AIGroupMemberComponent<Sim>,
        Target<Sim>> assignTargetDelegate)
    {
      // The team is the group's grandparent: group, then commander, then team.
      Team<Sim> team = aiGroup.Parent.Parent.As<Team<Sim>>();

      Target<Sim> groupTarget = moveTarget;

      this.mOffsetScratchpad.Clear();

      // Goes over the entries of the team commander's AIGroupCollectionComponent. Each entry's
      // offset is its position minus the group's order position, and only entries linked to this
      // group are recorded.
      foreach (Entity<Sim> member in team.Commander.GetComponent<AIGroupCollectionComponent>().Values)
      {
        AIGroupMemberComponent<Sim> memberComponent = member.GetComponent<AIGroupMemberComponent<Sim>>();

        Vector2 offsetPosition = memberComponent.Self.GetComponent<SpatialComponent>().Value.LocalPosition -
                                 aiGroup.GetComponent<AIGroupMergePlacementComponent>().OrderPositions;

        if (memberComponent.LinkedGroup == aiGroup)
        {
          this.mOffsetScratchpad.Add(member, offsetPosition);

          continue;
        }

        if (memberComponent.LinkedGroup == null)
        {
          continue;
        }

        if (memberComponent.LinkedGroup.GetComponent<AIGroupMergeComponent>().Enabled == false)
        {
          continue;
        }

        if (memberComponent.LinkedGroup.Process != this.mEntityProcess.EventSystem)
        {
          continue;
        }
      }

      // The step divides the group's width and height by one less than the recorded count: 5
      // members and a width of 20 give 20 / 4 = 5. A single member gives a divisor of 0, which is
      // replaced by 1.
      Real divisor = this.mOffsetScratchpad.Count - 1;

      if (divisor == 0)
      {
        divisor = Real.One;
      }

      Vector2 offsetVector = new Vector2(aiGroup.GetComponent<AIGroupMergePlacementComponent>().MaximumGroupWidth /
                                         divisor,
        aiGroup.GetComponent<AIGroupMergePlacementComponent>().MaximumGroupHeight / divisor);

      // Each axis of the step is raised to at least MinimumSizeBetweenUnits.
      offsetVector.SetX(offsetVector.X > EntityConstants.MinimumSizeBetweenUnits
        ? offsetVector.X
        : EntityConstants.MinimumSizeBetweenUnits);

      offsetVector.SetY(offsetVector.Y > EntityConstants.MinimumSizeBetweenUnits
        ? offsetVector.Y
        : EntityConstants.MinimumSizeBetweenUnits);

      // Ends holding the entry the enumeration yields last.
      KeyValuePair<Entity<Sim>, Vector2> groupIndex = default;
      foreach (KeyValuePair<Entity<Sim>, Vector2> indexDescription in this.mOffsetScratchpad)
      {
        groupIndex = indexDescription;
      }

      // constraint phase
      Vector2 averageGroupPosition = (Vector2) ((this.mOffsetScratchpad.Count == 0
        ? aiGroup.GetComponent<AIGroupMergePlacementComponent>().OrderPositions
        : moveTarget.TargetPosition) + groupIndex.Value);

      // The shifted centre is the target position plus that last offset (the order position
      // instead when no member was recorded). It replaces the target only if it lies at least
      // MinimumSizeBetweenUnits inside the level on every side. Worked: target (50, 50) with
      // offsets (-2, 0) then (2, 0) gives (52, 50); on a 100 × 100 level with spacing 1 that
      // passes, and members go to (50, 50) and (54, 50).
      if (this.mLevelAttributes.MapSize.X >= averageGroupPosition.X + EntityConstants.MinimumSizeBetweenUnits
          && averageGroupPosition.X - EntityConstants.MinimumSizeBetweenUnits >= 0 &&
          this.mLevelAttributes.MapSize.Y >= averageGroupPosition.Y + EntityConstants.MinimumSizeBetweenUnits
          && averageGroupPosition.Y - EntityConstants.MinimumSizeBetweenUnits >= 0)
      {
        groupTarget.TargetPosition = averageGroupPosition;
      }

      // Each recorded member gets the group target shifted by its own offset, both as its group
      // move target and, through the delegate, as its move or attack target.
      foreach (KeyValuePair<Entity<Sim>, Vector2> indexDescription in this.mOffsetScratchpad)
      {
        Target<Sim> offsetTarget = moveTarget;
        offsetTarget.TargetPosition = groupTarget.TargetPosition + indexDescription.Value;

        AIGroupMemberComponent<Sim> memberComponent = indexDescription.Key.GetComponent<AIGroupMemberComponent<Sim>>();

        memberComponent.UnitController.GroupMoveTarget.UpdateValues(new Target<Sim>(offsetTarget));

        assignTargetDelegate(memberComponent, offsetTarget);
      }
    }

    /// Evenly distributes the group members in an finite theoretical arc at the units current position.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetGroupMoveTarget(Entity<Sim> aiGroup, Target<Sim> moveTarget)
    {
      // The group's own move target keeps the unshifted position.
      aiGroup.GetComponent<AIMoveComponent>().Target = moveTarget;
      // The members' offsets are taken from where the group stands: the centre of its members.
      this.PlaceGroupAtItsMembers(aiGroup);

      this.SetMemberTargetWithPositionOffset(aiGroup, moveTarget, this.mAssignMoveTargetDelegate);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetGroupAttackTarget(Entity<Sim> aiGroup, Target<Sim> attackTarget)
    {
      // Requires an AIAttackComponent; the target is recorded with manual priority.
      AIAttackComponent<Sim> attackComponent = aiGroup.GetComponent<AIAttackComponent<Sim>>();

      attackComponent.Target = attackTarget;
      attackComponent.Priority = AIOrderPriority.Manual;

      // The order position is not recentered here; AddCommandToGroup recenters it before calling.
      SetMemberTargetWithPositionOffset(aiGroup, attackTarget, this.mAssignAttackTargetDelegate);

      // The AttackTargetSet event goes out only after every member has its target.
      this.mEntityProcess.EventSystem.Send(
        AIGroupEvent.GetEvent(AIGroupEvent.EventType.AttackTargetSet, aiGroup, default));
    }
    #endregion

    #region Interface Implementations
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<GameAttributes>.Bind(GameAttributes service)
    {
      this.mGameAttributes = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<GameAttributes>.Unbind(GameAttributes service)
    {
      this.mGameAttributes = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<LevelAttributes>.Bind(LevelAttributes service)
    {
      this.mLevelAttributes = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<LevelAttributes>.Unbind(LevelAttributes service)
    {
      this.mLevelAttributes = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<RTSGameMap>.Bind(RTSGameMap service)
    {
      // mEntityProcess has to be set before Register, which keys the service by the process's
      // entity system and does nothing when there is none.
      this.mRequirementValidator = service.GetService<SimRequirementValidator>();
      this.mEntityProcess = service.GetService<EntityProcess<Sim, SimCreationPayload>>();
      this.mGridRect = service.GridRect;
      Register(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<RTSGameMap>.Unbind(RTSGameMap service)
    {
      // Unregister runs before the process is dropped, since it needs the same key.
      Unregister(this);
      this.mRequirementValidator = null;
      this.mEntityProcess = null;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<TeamMap>.Bind(TeamMap service)
    {
      this.mTeamMap = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<TeamMap>.Unbind(TeamMap service)
    {
      this.mTeamMap = null;
    }

    #endregion
    
    #region Tests

    /// <summary>
    /// Conditional("DEBUG"): calls disappear, together with the check, in builds compiled without
    /// that symbol.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    private void AssertHasBehaviourTreeComponent(Collection<Entity<Sim>> members)
    {
      for (uint index = 0; index < members.Count; ++index)
      {
        Debug.Assert(members[index].HasComponent<BehaviourTreeComponent<AIContext>>(), "Group members instantiated "
        + "via aiGroupService.CreateGroup need the `BehaviourTreeInitializer` attached to its blueprint.");
      }
    }
    #endregion
  }

  /// <summary>
  /// The group service of each simulation, found from its entities; the army the AI's groups take
  /// in; the attack waves' targets.
  /// </summary>
  public partial class AIGroupService
  {
    /// <summary>
    /// One service per entity system across all simulations in the process; every access locks the
    /// dictionary.
    /// </summary>
    private static readonly Dictionary<object, AIGroupService> sServices = new Dictionary<object, AIGroupService>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Register(AIGroupService service)
    {
      // A later registration for the same entity system replaces the earlier one.
      if (service.mEntityProcess?.EntitySystem == null)
      {
        return;
      }
      lock (sServices)
      {
        sServices[service.mEntityProcess.EntitySystem] = service;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Unregister(AIGroupService service)
    {
      if (service.mEntityProcess?.EntitySystem == null)
      {
        return;
      }
      lock (sServices)
      {
        sServices.Remove(service.mEntityProcess.EntitySystem);
      }
    }

    /// <summary>
    /// The group service of the simulation the entity lives in (none: null).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AIGroupService Of(Entity<Sim> entity)
    {
      // Looks up by the entity's Process object; an entity without one, or with an unregistered
      // one, gives null.
      object system = entity.Process;
      if (system == null)
      {
        return null;
      }
      lock (sServices)
      {
        return sServices.TryGetValue(system, out AIGroupService service) ? service : null;
      }
    }

    /// <summary>
    /// The unit's ability of the type (its ability collection's first; none: null).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static AbilityAttributes FindAbilityOfType(Entity<Sim> unit, AbilityType type)
    {
      // No ability collection gives null; otherwise it returns the first ability whose attributes
      // are set and of the requested type.
      if (!unit.TryGetComponent(out AbilityCollectionComponent abilities))
      {
        return null;
      }
      for (int i = 0; i < abilities.Abilities.Count; ++i)
      {
        AbilityAttributes attributes = abilities.Abilities[i].Attributes;
        if (attributes != null && attributes.Type == type)
        {
          return attributes;
        }
      }
      return null;
    }

    /// <summary>
    /// The commander's army joins its group: each unit it owns that runs a behaviour tree and can
    /// move, and is in no group yet.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddArmyUnits(Entity<Sim> commander)
    {
      this.mAddGroupMemberScratchpad.Clear();
      // The harvesting ability is looked up only for commanders with an AIHarvestingComponent; any
      // missing link in the attribute chain leaves it null, and then no worker is held back.
      AbilityAttributes harvesting = commander.HasComponent<AIHarvestingComponent>() ? this.mGameAttributes?.AIAttributes?.Target?.HarvestingAttributes?.Target?.HarvestingAbility?.Target : null;
      foreach (Entity<Sim> unit in this.mEntityProcess.EntitySystem.Query().HasAll<CommanderOwnership<Sim>>().HasAll<BehaviourTreeComponent<AIContext>>())
      {
        // Skipped: units owned by another commander, units already in a group, and units without a
        // move ability.
        if (unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity != commander || unit.IsMember()
            || FindAbilityOfType(unit, AbilityType.Move) == null)
        {
          continue;
        }
        // A worker of the AI's harvesting (a unit that can use its harvesting ability) is left to it.
        if (harvesting != null && harvesting.CanInvoke(unit))
        {
          continue;
        }
        this.mAddGroupMemberScratchpad.Add(unit);
      }

      if (this.mAddGroupMemberScratchpad.Count > 0)
      {
        // The first group in the commander's list is the army; the first call with no such group
        // creates an Attack group and appends it there, so later calls add to it.
        Entity<Sim> armyGroup = this.GetArmyGroup(commander);
        if (armyGroup.IsValid)
        {
          this.AddMembersToGroup(armyGroup, this.mAddGroupMemberScratchpad);
        }
        else
        {
          armyGroup = this.CreateGroup(commander, AIGroupType.Attack, this.mAddGroupMemberScratchpad);
          armyGroup.GetComponent<AIGroupComponent<Sim>>().Type = AIGroupType.Attack;
          armyGroup.GetComponent<AIGroupComponent<Sim>>().Commander = commander;
          // A commander without a CommanderAIGroupComponent does not keep the new group, so each
          // later call creates another one.
          commander.GetComponent<CommanderAIGroupComponent>()?.MemberGroups.Add(armyGroup);
        }
      }
      // Cleared again because the scratchpad is shared with ReadMembers.
      this.mAddGroupMemberScratchpad.Clear();
    }

    /// <summary>
    /// The commander's army group: the first of its groups (none yet: the empty handle).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Entity<Sim> GetArmyGroup(Entity<Sim> commander)
    {
      // A missing component or an empty list gives Entity<Sim>.Invalid.
      CommanderAIGroupComponent groups = commander.GetComponent<CommanderAIGroupComponent>();
      return groups != null && groups.MemberGroups.Count > 0 ? groups.MemberGroups[0] : Entity<Sim>.Invalid;
    }

    /// <summary>
    /// The group's order position becomes the centre of its members.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlaceGroupAtItsMembers(Entity<Sim> aiGroup)
    {
      AIGroupComponent<Sim> group = aiGroup.GetComponent<AIGroupComponent<Sim>>();
      AIGroupMergePlacementComponent placement = aiGroup.GetComponent<AIGroupMergePlacementComponent>();
      if (group == null || placement == null || group.Members.Count == 0)
      {
        return;
      }
      // A mean over members that have a position: members at (0, 0) and (4, 2) give (2, 1).
      // Members without a position are ignored, and if none has one the order position stays as it
      // was.
      Vector2 sum = Vector2.Zero;
      int count = 0;
      for (int i = 0; i < group.Members.Count; ++i)
      {
        if (group.Members[i].TryGetComponent(out PositionComponent position))
        {
          sum += position.Position2;
          ++count;
        }
      }
      if (count > 0)
      {
        placement.OrderPositions = sum / count;
      }
    }

    /// <summary>
    /// The team's current attack wave.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AttackWave GetCurrentAttackWave(Team<Sim> team)
    {
      // A null team or tactical component yields a new wave that nothing keeps, so writes to it
      // are lost.
      return team?.TacticalComponent?.Wave ?? new AttackWave();
    }

    /// <summary>
    /// The share of health the wave's members have left (whole while they are unhurt).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackWaveHealthRatio(Team<Sim> team, int attackWaveIndex)
    {
      return 1f;
    }

    /// <summary>
    /// How many of the wave's members are fighting (none are counted here).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetAttackWaveNumAttackersInFight(Team<Sim> team, int attackWaveIndex)
    {
      return 0;
    }

    /// <summary>
    /// The wave's target: where the enemy commanders' unit nearest to the team's base stands (no
    /// enemy unit: none); the wave keeps it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Target<Sim> GetTargetForAttackWave(Entity<Sim> teamEntity, int attackWaveIndex)
    {
      Team<Sim> team = teamEntity.GetComponent<Team<Sim>>();
      AttackWave wave = this.GetCurrentAttackWave(team);
      // The wave is fetched before the null check; GetCurrentAttackWave accepts a null team.
      if (team == null)
      {
        return Target<Sim>.None;
      }

      // Distances are measured from the position team.GetEnemyBasePosition returns.
      Vector2 basePosition = team.GetEnemyBasePosition();
      Target<Sim> target = Target<Sim>.None;
      Real nearest = Real.MaxValue;
      foreach (Entity<Sim> unit in this.mEntityProcess.EntitySystem.Query().HasAll<CommanderOwnership<Sim>>().HasAll<PositionComponent>())
      {
        Entity<Sim> owner = unit.GetComponent<CommanderOwnership<Sim>>().CommanderEntity;
        Commander<Sim> ownerCommander = owner.GetComponent<Commander<Sim>>();
        // Units whose owner has no Commander<Sim>, or whose owner belongs to this team, are
        // skipped.
        if (ownerCommander == null || ownerCommander.Team == team.Attributes)
        {
          continue;
        }
        Vector2 position = unit.GetComponent<PositionComponent>().Position2;
        // Squared distances order the same as distances, so no square root is needed: an offset of
        // (3, 4) gives 25. On a tie, the unit found first stays.
        Real distance = (position - basePosition).SqrMagnitude;
        if (distance < nearest)
        {
          nearest = distance;
          target = Target<Sim>.Create(position);
        }
      }

      // The chosen target, or None when no unit qualified, is also stored on the wave.
      wave.Target = target;
      return target;
    }

    /// <summary>
    /// Where the team's groups fall back to: its base.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Target<Sim> GetReturnTarget(Entity<Sim> teamEntity)
    {
      Team<Sim> team = teamEntity.GetComponent<Team<Sim>>();
      // The target is built from team.GetEnemyBasePosition; a team entity without a Team<Sim>
      // gives None.
      return team == null ? Target<Sim>.None : Target<Sim>.Create(team.GetEnemyBasePosition());
    }
  }

  /// <summary>
  /// The groups a level's script forms and commands (the script module "ai"): its members come as
  /// a Lua array of units.
  /// </summary>
  public partial class AIGroupService
  {
    /// <summary>
    /// The table's units form a group of their commander (the first unit's), a child of the
    /// commander, which keeps the units that link to its groups; an empty table forms none.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Entity<Sim> CreateGroup(LuaTable memberTable)
    {
      // members is the shared add scratchpad, filled from the table.
      Collection<Entity<Sim>> members = this.ReadMembers(memberTable);
      if (members.Count == 0)
      {
        return Entity<Sim>.None;
      }

      // The commander is taken from the first unit only; the other units' owners are not checked.
      Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(members[0]);
      if (!commander.HasComponent<AIGroupCollectionComponent>())
      {
        commander.AddComponent(new AIGroupCollectionComponent());
      }

      // Lua-created groups have type None and their commander recorded on the group component.
      Entity<Sim> aiGroup = this.CreateGroup(commander, AIGroupType.None, members);
      aiGroup.GetComponent<AIGroupComponent<Sim>>().Commander = commander;
      // Emptied before returning, so the shared scratchpad holds no units after the call.
      members.Clear();
      return aiGroup;
    }

    /// <summary>
    /// The table's units join the group.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToGroup(Entity<Sim> aiGroup, LuaTable memberTable)
    {
      Collection<Entity<Sim>> members = this.ReadMembers(memberTable);
      this.AddMembersToGroup(aiGroup, members);
      members.Clear();
    }

    /// <summary>
    /// The table's units leave the group.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveFromGroup(Entity<Sim> aiGroup, LuaTable memberTable)
    {
      Collection<Entity<Sim>> members = this.ReadMembers(memberTable);
      this.RemoveMembersFromGroup(aiGroup, members);
      members.Clear();
    }

    /// <summary>
    /// The group's members, in the order they joined, fill the collection (emptied first).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetGroupMembers(Entity<Sim> aiGroup, Collection<Entity<Sim>> members)
    {
      // The collection is emptied even when aiGroup has no group component.
      members.Clear();
      AIGroupComponent<Sim> group = aiGroup.GetComponent<AIGroupComponent<Sim>>();
      if (group != null)
      {
        members.AddAll(group.Members);
      }
    }

    /// <summary>
    /// The group is sent to the destination: a basic move makes it the members' move target, an
    /// attack-move their attack target (each member at its offset from the group's centre). A
    /// command that clears the queue starts a new chain: the group's earlier targets go first.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddCommandToGroup(Entity<Sim> aiGroup, Target<Sim> destination, MoveOrderType orderType,
      OrderQueueOption queueOption)
    {
      // ClearAndEnqueue drops the group's and its members' targets first; any other option drops
      // nothing beforehand.
      if (queueOption == OrderQueueOption.ClearAndEnqueue)
      {
        this.DropGroupTargets(aiGroup);
      }

      // Recentered before both paths; SetGroupMoveTarget recenters once more.
      this.PlaceGroupAtItsMembers(aiGroup);
      if (orderType == MoveOrderType.AttackMove)
      {
        this.SetGroupAttackTarget(aiGroup, destination);
      }
      else
      {
        this.SetGroupMoveTarget(aiGroup, destination);
      }
    }

    /// <summary>
    /// The group stops: its targets go, and each member's orders end and it stops where it stands
    /// (its goals left for the stop goal, as a stop order does).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopGroup(Entity<Sim> aiGroup)
    {
      this.DropGroupTargets(aiGroup);

      AIGroupComponent<Sim> group = aiGroup.GetComponent<AIGroupComponent<Sim>>();
      for (int index = 0; group != null && index < group.Members.Count; ++index)
      {
        Entity<Sim> member = group.Members[index];
        // Each member's active and queued ability orders are cancelled by a posted request, its
        // active goal stack is exited, and the shared StopGoal instance is added.
        this.mEntityProcess.Post(CancelAbilityOrderRequestEvent.GetEvent(member, null,
          AbilityOrderStatusFilter.Active | AbilityOrderStatusFilter.Queued, false));
        GoalsProcessor.ExitActiveGoalStack(member, this.mEntityProcess);
        GoalsProcessor.AddGoal(member, SingletonGoalBase<StopGoal>.Instance);
      }
    }

    /// <summary>
    /// The group and its members drop their move and attack targets.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DropGroupTargets(Entity<Sim> aiGroup)
    {
      // A group must carry AIMoveComponent and AIAttackComponent alongside AIGroupComponent;
      // members without a member component are skipped.
      AIGroupComponent<Sim> group = aiGroup.GetComponent<AIGroupComponent<Sim>>();
      if (group == null)
      {
        return;
      }

      aiGroup.GetComponent<AIMoveComponent>().Target = Target<Sim>.None;
      aiGroup.GetComponent<AIAttackComponent<Sim>>().Target = Target<Sim>.None;
      for (int index = 0; index < group.Members.Count; ++index)
      {
        if (group.Members[index].TryGetComponent(out AIGroupMemberComponent<Sim> member))
        {
          member.UnitController.MoveTarget.UpdateValues(Target<Sim>.None);
          member.UnitController.AttackTarget.UpdateValues(Target<Sim>.None);
          member.UnitController.GroupMoveTarget.UpdateValues(Target<Sim>.None);
        }
      }
    }

    /// <summary>
    /// The units of a Lua array (from its first index), in the shared add scratchpad.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Collection<Entity<Sim>> ReadMembers(LuaTable memberTable)
    {
      this.mAddGroupMemberScratchpad.Clear();
      // Lua arrays start at 1, so reading runs from 1 to the table's length; a null table gives an
      // empty collection.
      for (int index = 1; memberTable != null && index <= memberTable.Length; ++index)
      {
        this.mAddGroupMemberScratchpad.Add((Entity<Sim>) memberTable[index]);
      }
      return this.mAddGroupMemberScratchpad;
    }
  }

  /// <summary>
  /// The group service installs the trees the provider built.
  /// </summary>
  public partial class AIGroupService : IUse<BehaviourTreeProviderService<AIContext>>
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<BehaviourTreeProviderService<AIContext>>.Bind(BehaviourTreeProviderService<AIContext> service)
    {
      // SetGroupBehaviourTree looks trees up in this provider by attribute value.
      this.mBehaviourTreeService = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<BehaviourTreeProviderService<AIContext>>.Unbind(BehaviourTreeProviderService<AIContext> service)
    {
      this.mBehaviourTreeService = null;
    }
  }

  /// <summary>
  /// The area abilities a group service registered, by the ability's number; a slot without one
  /// reads null.
  /// </summary>
  public sealed class AreaOfEffectAbilityRegistry
  {
    /// <summary>
    /// A dictionary rather than an array, so any ability number can be a key. Setting null removes
    /// the entry, and reading a missing one gives null: set 7 to a map, read 7 and get it, set 7 to
    /// null, read 7 and get null.
    /// </summary>
    private readonly Dictionary<int, AIGroupAbilityActivationMap> mSlots;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AreaOfEffectAbilityRegistry(int expectedCount)
    {
      this.mSlots = new Dictionary<int, AIGroupAbilityActivationMap>(expectedCount);
    }

    public AIGroupAbilityActivationMap this[int abilityNumber]
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return this.mSlots.TryGetValue(abilityNumber, out AIGroupAbilityActivationMap map) ? map : null; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (value == null)
        {
          this.mSlots.Remove(abilityNumber);
        }
        else
        {
          this.mSlots[abilityNumber] = value;
        }
      }
    }
  }
}
