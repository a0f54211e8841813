/*
 * Runs the AI side of the simulation each tick and reacts to group-related events. OnInitialize
 * subscribes nine event handlers and OnShutdown removes the same nine. DoProcess then runs four
 * passes in a fixed order: navigation grids of group entities, influence maps of child entities,
 * one behaviour-tree tick per group, and a pass that clears ability targets and repaints debug
 * team colours. Handlers forward group creation and teardown to AIGroupService and register
 * activation grids and ability target entities for reaping. They also pass ability activation maps
 * between the Added and Removed handlers through two shared lists. Services arrive through the
 * IUse Bind and Unbind methods, and BehaviourTreeHelper is initialized both when the tree provider
 * binds and again in OnInitialize.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Audio.Events;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;
using Carbon.Simulation.Events;
using SpatialComponent = Carbon.Simulation.PositionComponent;
using TeamComponent = Carbon.Simulation.Team<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
  public sealed partial class AIGroupProcessor : SimProcessorBase, IUse<BehaviourTreeProviderService<AIContext>>, IUse<
    AIGroupService>, IUse<LevelAttributes>, IUse<RTSGameMap>, IUse<GameAttributes>, IUse<TeamMap>
  {
    #region Fields
    
    /// <summary>
    /// Taken from the RTSGameMap's services when it binds and null after it unbinds; group and
    /// member events go out through it, and it is handed to RemoveGroupMember and to
    /// BehaviourTreeHelper.
    /// </summary>
    private SimRequirementValidator mRequirementValidator;
    private GameAttributes mGameAttributes;

    private BehaviourTreeProviderService<AIContext> mBehaviourTreeService;
    private AIGroupService mAIGroupService;
    private LevelAttributes mLevelAttributes;

    /// <summary>
    /// Created in OnInitialize; supplies the cell heights that seed a new defence map and that
    /// UpdateDefenseMap compares against 1.
    /// </summary>
    private HeightGridLayer mHeightGridLayer;
    /// <summary>
    /// One rectangle shared by every entity: ProcessGrids moves it to each matched entity in turn,
    /// so NotifyGridsUpdated walks it wherever the last ProcessGrids call left it.
    /// </summary>
    private GridRect mGridRect;
    /// <summary>
    /// Stored only at the end of OnInitialize, so until then the handlers that create or reap
    /// entities, and the tree-provider Bind, see null here.
    /// </summary>
    private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
    private TeamMap mTeamMap;

    /// <summary>
    /// Scratch lists kept across calls so the passes and handlers do not allocate each time; each
    /// user clears a list before filling it.
    /// </summary>
    private readonly Collection<Entity<Sim>> mGroupMemberScratchpad;
    private readonly Collection<Target<Sim>> mTargetFinderScratchpad;
    
    private const int kExpectedAbilityCount = 20;
    private const int kInfluenceMapStackPoolSize = 160;
    /// <summary>
    /// Static, so every processor instance shares it and each OnInitialize replaces it; its factory
    /// builds a fresh one-entry collection and takes that entry, a new InfluenceMap&lt;int&gt;(6).
    /// </summary>
    public static StackPool<InfluenceMap<int>> sInfluenceMapPool;

    /// <summary>
    /// Filled per AI commander in ProcessInfluenceMaps: first the enemy commanders, then their
    /// influence maps, which are handed to UpdateWithEnemyInfluence.
    /// </summary>
    private readonly Collection<InfluenceMap<int>> mInfluenceMapsScratchpad;
    private readonly Collection<Entity<Sim>> mEnemyCommanderCollectionScratchpad;
    /// <summary>
    /// Handed between the two ability handlers: the Removed handler activates what the last Added
    /// event put in mAbilitiesToAdd and refills mAbilitiesToRemove, while the Added handler
    /// deactivates what the last Removed event left and refills mAbilitiesToAdd. The order in which
    /// those events arrive therefore decides what gets activated or deactivated.
    /// </summary>
    private readonly Collection<AIGroupAbilityActivationMap> mAbilitiesToRemove;
    private readonly Collection<AIGroupAbilityActivationMap> mAbilitiesToAdd;

    /// <summary>
    /// Delegates made once in the constructor; DoProcess hands the four process delegates to the
    /// per-entity iteration instead of converting method groups every tick.
    /// </summary>
    private readonly InfluenceMap<int>.CellValueModifier mIncreaseDefenseGridDelegate;
    private readonly InfluenceMap<int>.CellValueModifier mIncreaseAbilityGridDelegate;
    private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessInfluenceMapsDelegate;
    private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessAIGroupDelegate;
    private readonly Action<Entity<Sim>, IConsistencyRecord> mNotifyGridsUpdatedDelegate;
    private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessGridsDelegate;
    private readonly Action<Entity<Sim>> mCleanAIGroupsDelegate;

    #endregion

    #region EntityProcess

    /// <summary>
    /// mLevelAttributes must already be bound when this runs, since the grid rectangle is sized
    /// from its map size; the rectangle starts at (1, 1).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      entityProcess.AddCallback<GameOverEvent>(GameOverEventHandler);
      entityProcess.AddCallback<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
      entityProcess.AddCallback<VitalTransactionCreatedEvent<Sim>>(VitalTransactionCreatedEventHandler);
      entityProcess.AddCallback<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
      entityProcess.AddCallback<AIAssignedAbilityTransitionEvent>(AIAssignedAbilityTransitionEventHandler);
      entityProcess.AddCallback<RequestDestroyAIGroupEvent>(RequestDestroyAIGroupEventHandler);
      entityProcess.AddCallback<RequestCreateAIGroupEvent>(RequestCreateAIGroupEventHandler);
      entityProcess.AddCallback<AIGroupAbilityRemovedEvent>(AIGroupAbilityRemovedEventHandler);
      entityProcess.AddCallback<AIGroupAbilityAddedEvent>(AIGroupAbilityAddedEventHandler);
      mHeightGridLayer = entityProcess.CreateLayer<HeightGridLayer>();
      mGridRect = new GridRect(Vector2.One, this.mLevelAttributes.MapSize, 1.0f);
      
      sInfluenceMapPool = new StackPool<InfluenceMap<int>>(() => TeamInfluencePoolBuilder().GetValueAtIndex(0));

      mEntityProcess = entityProcess;

      // The services are bound before the process is known: the tree helper takes them all now.
      BehaviourTreeHelper.Initialize(this.mRequirementValidator, entityProcess, this.mBehaviourTreeService, this.mTeamMap);
    }

    /// <summary>
    /// Removes exactly the handlers OnInitialize added; keep the two lists in step when a handler
    /// is added or dropped.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
    {
      entityProcess.RemoveCallback<GameOverEvent>(GameOverEventHandler);
      entityProcess.RemoveCallback<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
      entityProcess.RemoveCallback<VitalTransactionCreatedEvent<Sim>>(VitalTransactionCreatedEventHandler);
      entityProcess.RemoveCallback<AICommanderCreatedEvent>(AICommanderCreatedEventHandler);
      entityProcess.RemoveCallback<AIAssignedAbilityTransitionEvent>(AIAssignedAbilityTransitionEventHandler);
      entityProcess.RemoveCallback<RequestDestroyAIGroupEvent>(RequestDestroyAIGroupEventHandler);
      entityProcess.RemoveCallback<RequestCreateAIGroupEvent>(RequestCreateAIGroupEventHandler);
      entityProcess.RemoveCallback<AIGroupAbilityRemovedEvent>(AIGroupAbilityRemovedEventHandler);
      entityProcess.RemoveCallback<AIGroupAbilityAddedEvent>(AIGroupAbilityAddedEventHandler);

      // Unbind is not called at the end of a session: the tree helper lets this simulation go here.
      BehaviourTreeHelper.Shutdown(entityProcess);
    }

    /// <summary>
    /// Order matters within a tick: ProcessGrids moves the shared grid rectangle before
    /// NotifyGridsUpdated walks it, and each group's tree ticks after this tick's influence maps
    /// have been updated.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
      IConsistencyRecord consistencyRecord)
    {
      entityProcess.ForEachMatchingEntity(mProcessGridsDelegate, consistencyRecord);
      // Influence maps live on child entities: a matched entity's parent carries the sim state and
      // ownership, and its grandparent is the team.
      entityProcess.ForEachMatchingChildEntity(mProcessInfluenceMapsDelegate, consistencyRecord);
      entityProcess.ForEachMatchingEntity(mProcessAIGroupDelegate, consistencyRecord);
      entityProcess.ForEachMatchingEntity(mNotifyGridsUpdatedDelegate, consistencyRecord);
    }
    #endregion

    #region Process

    /// <summary>
    /// An entity whose parent has reached the Completed state is left untouched for the rest of the
    /// tick.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Matches(typeof(InfluenceMapComponent<int>), typeof(SimInfluenceMapComponent), typeof(SpatialComponent))]
    private void ProcessInfluenceMaps(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    {
      if (entity.Parent.GetComponent<SimStateComponent>().CurrentState == Carbon.Sim.SimState.Completed)
      {
        return;
      }
      
      InfluenceMapComponent<int> influenceMapComponent = entity.GetComponent<InfluenceMapComponent<int>>();
      Vector2 entityPosition = entity.GetComponent<SpatialComponent>().Value.LocalPosition;
      
      // A map already held gets the ability-grid increment on each cell; the first time, a map is
      // taken from the shared pool, told it changed, and every cell is seeded from the height
      // layer.
      if (influenceMapComponent.InfluenceMap != null)
      {
        influenceMapComponent.InfluenceMap.ForEachCellValue(IncreaseAbilityGrid);
      }
      else
      {
        influenceMapComponent.InfluenceMap = sInfluenceMapPool.Acquire();
        influenceMapComponent.InfluenceMap.MapChanged();
        // iterate through the map an assign HeightGrid values to the defence influence map cells
        influenceMapComponent.InfluenceMap.ForEachCell(InitializeDefenceMapCell);
      }
      
      // Every influence's sources follow the entity to its current position and decay before the
      // behaviour reads the map.
      this.UpdateAbilityGrids(influenceMapComponent, entityPosition);

      influenceMapComponent.Behaviour.Update(influenceMapComponent.InfluenceMap,
        new InfluenceMap<int>.BehaviourContext(entity, (Team<Sim>) entity.Parent.Parent));

      // Only AI-owned entities get the defence map, the per-cell decay and the enemy influence;
      // entities of any other owner stop after the behaviour update.
      if (entity.Parent.GetComponent<OwnedComponent>().OwnerType == OwnerType.AI)
      {
        UpdateDefenseMap(entity, entityPosition);

        // Each cell drops by one after the defence increments, floored at zero by
        // DecreseCellValue.
        influenceMapComponent.InfluenceMap.ForEachCell(DecreseCellValue);

        this.mInfluenceMapsScratchpad.Clear();
      
        Team<Sim> team = (Team<Sim>) entity.Parent.Parent;
        this.mEnemyCommanderCollectionScratchpad.Clear();
        team.GetEnemyCommanders(this.mEnemyCommanderCollectionScratchpad);
        for (uint index = 0; index < this.mEnemyCommanderCollectionScratchpad.Count; ++index)
          this.mInfluenceMapsScratchpad.Add(this.mEnemyCommanderCollectionScratchpad[index]
            .GetComponent<InfluenceMapComponent<int>>().InfluenceMap);

        // The team index passed on is zero-based: team number 2 becomes index 1.
        influenceMapComponent.Behaviour.UpdateWithEnemyInfluence(influenceMapComponent.InfluenceMap, team.Number - 1,
          this.mInfluenceMapsScratchpad);
      }
    }
    
    /// <summary>
    /// On its first process the entity announces itself with a Created AIGroupEvent that names no
    /// member; on every tick its navigation grid weights evaporate.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Matches(typeof(SimNavigationGridComponent), typeof(SpatialComponent))]
    private void ProcessGrids(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    { 
      SimNavigationGridComponent simNavigationGridComponent =
        entity.GetComponent<SimNavigationGridComponent>();
      
      Vector2 entityPosition = entity.GetComponent<SpatialComponent>().Value.LocalPosition;
      
      if (simNavigationGridComponent.IsFirstProcess)
      {
        this.mRequirementValidator.SendEvent(AIGroupEvent.GetEvent(AIGroupEvent.EventType.Created, entity, null));
      }

      this.mGridRect.Position = entityPosition;
      simNavigationGridComponent.GridWeightLayer.Evaporate();
    }

    /// <summary>
    /// A group whose parent has reached Completed does not tick; otherwise its tree ticks once with
    /// the context BehaviourTreeHelper stored on the component.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Matches(typeof(AIGroupComponent<Sim>), typeof(BehaviourTreeComponent<AIContext>), typeof(SimStateComponent))]
    private void ProcessAIGroup(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    {
      if (entity.Parent.GetComponent<SimStateComponent>().CurrentState == Carbon.Sim.SimState.Completed)
      {
        return;
      }

      BehaviourTreeComponent<AIContext> behaviourTreeComponent
        = entity.GetComponent<BehaviourTreeComponent<AIContext>>();

      behaviourTreeComponent.BehaviourTree.Tick(behaviourTreeComponent.Context);
    }
    
    /// <summary>
    /// Marked Conditional("DEBUG"), so calls to it are removed from builds compiled without that
    /// symbol.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Conditional("DEBUG")]
    private void AbilityGridsPostProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
      IConsistencyRecord consistencyRecord)
    {
      entityProcess.ForEachMatchingChildEntity(mNotifyGridsUpdatedDelegate, consistencyRecord);
    }

    /// <summary>
    /// Clears the entity's found ability targets and marks its health potential fields as updated;
    /// indexing up to MaxTeamCount assumes the list holds at least that many, which
    /// AICommanderCreatedEventHandler ensures for commanders.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [Matches(typeof(AIAbilityTargetComponent), typeof(AIGroupMemberComponent<Sim>), typeof(SimInfluenceMapComponent))]
    private void NotifyGridsUpdated(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
    {
      entity.GetComponent<AIAbilityTargetComponent>().Targets.Clear();
      for (int index = 0; index < EntityConstants.MaxTeamCount; ++index)
      {
        entity.GetComponent<AIGroupMemberComponent<Sim>>().HealthPotentialFields[index].MarkAsUpdated();
      }

      // Walks the shared rectangle row by row from its minimum coordinates up to its size; each
      // new row restarts at column 0, not at the minimum column.
      for (CellCoordinate coordinates = this.mGridRect.MinCoordinates;
        coordinates.Y < mGridRect.Size.Y;
        coordinates.NextRow())
      {
        for (; coordinates.X < mGridRect.Size.X; coordinates.NextColumn())
        {
          GridCell cell = this.mGridRect.GetCell(coordinates);

          // The cell's value for the parent's team picks the debug colour, and the colour table is
          // indexed by the team value minus one.
          int cellValue = this.mGridRect.GetValue(cell, 0, entity.Parent.GetComponent<TeamComponent>().Value);
          DebugMoveTextureComponent.SetColor(entity.GetComponent<SimInfluenceMapComponent>().MapTexture, cell,
            DebugMoveTextureComponent.GetTeamColor(entity.Parent.GetComponent<TeamComponent>().Value - 1, cellValue));
        }

        coordinates.X = 0;
      }
    }
    
    /// <summary>
    /// For each influence, both its tell source and its increment source are moved to the entity's
    /// position and then decayed by that influence's pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateAbilityGrids(InfluenceMapComponent<int> influenceMapComponent, Vector2 entityPosition)
    {
      influenceMapComponent.InfluenceMap.ForEachInfluence((key, influence) =>
      {
        influence.TellSource.Position = entityPosition;
        influence.TellSource.Decay(influence.Pattern);
        influence.IncrementSource.Position = entityPosition;
        influence.IncrementSource.Decay(influence.Pattern);
      });
    }

    /// <summary>
    /// Raises the commander's defence map over the area from the map's position to the level size
    /// plus two on each axis.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateDefenseMap(Entity<Sim> commander, Vector2 entityPosition)
    {
      // The enemy is chosen from the commander's parent team value: 1 reads Team2Component from
      // the root, any other value reads Team1Component.
      Team<Sim> enemy = commander.Parent.GetComponent<TeamComponent>().Value == 1
        ? commander.Root.GetComponent<Team2Component>().Value
        : commander.Root.GetComponent<Team1Component>().Value;

      enemy.GetEnemyBasePosition();

      InfluenceMapComponent<int> influenceMapComponent = commander.GetComponent<InfluenceMapComponent<int>>();
      Vector2 position = influenceMapComponent.InfluenceMap.Position;
      // With a 64 × 64 level this is (66, 66); the start and end corners both get one added and
      // the render-to-sim offset subtracted before they become cell coordinates.
      Vector2 sizeAndOffset = this.mLevelAttributes.MapSize + (Vector2.One * 2);
      CellCoordinate cellCoordinates =
        new CellCoordinate(position + Vector2.One - EntityConstants.RenderToSimPositionOffset);
      CellCoordinate sizeCoordinates =
        new CellCoordinate(sizeAndOffset + Vector2.One - EntityConstants.RenderToSimPositionOffset);
      
      for (CellCoordinate coordinates = cellCoordinates;
        coordinates.Y < sizeCoordinates.Y;
        coordinates.NextRow())
      {
        for (; coordinates.X < sizeCoordinates.X; coordinates.NextColumn())
        {
          GridCell gridCell = new GridCell(coordinates);
          // A cell higher than 1 spreads an increment over every cell from the enemy base's cell
          // to the end of the area, skipping the high cell itself; any other cell raises only
          // itself.
          if (this.mHeightGridLayer.GetContent(gridCell).Height > 1.0f)
          {
            for (CellCoordinate rest = new CellCoordinate(enemy.GetEnemyBasePosition());
              rest.Y < sizeCoordinates.Y;
              rest.NextRow())
            {
              for (; rest.X < sizeCoordinates.X; rest.NextColumn())
              {
                GridCell nextGridCell = new GridCell(rest);
                if (nextGridCell != gridCell)
                {
                  influenceMapComponent.InfluenceMap.IncreaseValue(nextGridCell, IncrementDefenseGridCell);
                }
              }

              // After each inner row, the column restarts at the outer loop's starting column, not
              // at the base's column.
              rest.X = cellCoordinates.X;
            }
          }
          else
          {
            influenceMapComponent.InfluenceMap.IncreaseValue(gridCell, IncrementDefenseGridCell);
          }
        }

        // Each row of the outer walk restarts at the start corner's column.
        coordinates.X = cellCoordinates.X;
      }
    }
    #endregion
    
    #region Helpers


    /// <summary>
    /// Returns the first of slots 0 to 5 whose ability, compared as an int, equals the given
    /// attributes; when nothing matches it returns -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int FindAbility(AIGroupMemberComponent<Sim> groupMemberComponent, AbilityAttributes abilityAttributes)
    {
      for (int index = 0; index < 6; ++index)
      {
        if ((int) groupMemberComponent.Abilities[index]?.Self == (int) abilityAttributes)
        {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Appends to targets without clearing them first. For each activation of the map, it takes the
    /// member's ability in the map's slot and, for each of that activation's target components,
    /// reads the finder entity the map assigns to it. Finders with no targets are passed over; the
    /// rest add their valid targets through FindTargetsFromGrid.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetTargetsForAbility(Entity<Sim> entity, AIGroupAbilityActivationMap abilityActivationMap,
      Collection<Target<Sim>> targets)
    {
      AIGroupMemberComponent<Sim> groupMemberComponent = entity.GetComponent<AIGroupMemberComponent<Sim>>();

      for (int i = 0; i < abilityActivationMap.Activations.Count; ++i)
      {
        Ability ability = groupMemberComponent.Abilities[abilityActivationMap.Index];

        AbilityTargetComponent[] targetComponents = ability.Self.Activations[i].TargetComponents;

        for (int j = 0; j < targetComponents.Length; ++j)
        {
          AIAbilityTargetComponent targetFinderComponent
            = abilityActivationMap.EntityMap[targetComponents[j]].GetComponent<AIAbilityTargetComponent>();

          if (targetFinderComponent.Targets.HasElements == false)
          {
            continue;
          }
          
            
          FindTargetsFromGrid(entity, targetFinderComponent, targets, ability.Self);
        }
      }
    }

    /// <summary>
    /// Sends MemberMissingParent with the member first and the group second, drops the member from
    /// the group's member list, and ends with a Destroyed member event that lists the group first.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveFromAIGroup(Entity<Sim> entity)
    {
      Entity<Sim> entityCopy = entity;

      if (entity.TryParent(entityCopy.Visit, out Entity<Sim> AIGroup))
      {
        this.mRequirementValidator.SendEvent(AIGroupEvent.GetEvent(AIGroupEvent.EventType.MemberMissingParent,
          entity, AIGroup));

        AIGroup.GetComponent<AIGroupMembersComponent>().RemoveGroupMember(entity, this.mRequirementValidator);
      }
      else
      {
        // A member without a parent stops here with an InvalidOperationException naming its root,
        // and neither event is sent.
        throw new InvalidOperationException(
          $"Carbon.Simulation.AIGroupProcessor.RemoveFromAIGroup - {entityCopy.Root.ToString()}.");
      }
      
      this.mRequirementValidator.SendEvent(
        AIGroupMemberEvent.GetEvent(AIGroupMemberEvent.EventType.Destroyed, AIGroup, entity));
    }

    /// <summary>
    /// Walks every descendant of the entity breadth-first: the scratchpad grows while it is read
    /// and the loop rereads its count, so appended children are visited too. Each descendant with
    /// an AIAbilityTargetComponent is registered for reaping; the entity itself is not checked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveAIAbilityTargetComponent(Entity<Sim> entity)
    {
      this.mGroupMemberScratchpad.Clear();
      
      this.mGroupMemberScratchpad.AddAll(entity.Children);
      
      for (uint index = 0; index < this.mGroupMemberScratchpad.Count; ++index)
      {
        if (this.mGroupMemberScratchpad[index].TryGetComponent(out AIAbilityTargetComponent _))
        {
          this.mEntityProcess.RegisterForReaping(this.mGroupMemberScratchpad[index]);
        }
        if (this.mGroupMemberScratchpad[index].Children.HasElements)
        {
          this.mGroupMemberScratchpad.AddAll(this.mGroupMemberScratchpad[index].Children);
        }
      }
    }
    
    /// <summary>
    /// Builds a one-entry collection keyed None holding a new InfluenceMap&lt;int&gt;(6); the
    /// pool's factory takes that entry.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static SortedCollection<TeamAttributes, InfluenceMap<int>> TeamInfluencePoolBuilder()
    {
      SortedCollection<TeamAttributes, InfluenceMap<int>> result
        = new SortedCollection<TeamAttributes, InfluenceMap<int>> {
          {TeamAttributes.None, new InfluenceMap<int>(6)}
        };
      
      return result;
    }

    /// <summary>
    /// Reaps every activation grid the entity's active area abilities point to, then the entity
    /// itself; without an AreaOfEffectReferenceCountComponent, only the entity is reaped.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CleanAIGroups(Entity<Sim> entity)
    {
      if (entity.TryGetComponent(out AreaOfEffectReferenceCountComponent activeAoeAbilities))
      {
        BufferedSortedCollection<uint, AIGroupAbilityActivationMap> abilities = activeAoeAbilities.Values;

        for (uint index = 0; index < abilities.Count; ++index)
        {
          this.mEntityProcess.RegisterForReaping(abilities[index].ActivationGrid);
        }
      }

      this.mEntityProcess.RegisterForReaping(entity);
    }
    #endregion
    
    #region EventHandler

    /// <summary>
    /// The group destroyed is whatever entity the event's Comparer field holds.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GameOverEventHandler(GameOverEvent ev)
    {
      this.mAIGroupService.DestroyGroup(ev.Comparer);
    }
    
    /// <summary>
    /// Every lifetime-stage event runs through this handler, and DestroyGroup returns at once for
    /// an entity without a member component. A group member is then removed from its parent group
    /// and its area-ability activation grids are reaped, but the entity itself is not registered
    /// for reaping here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
    {
      for (uint index = 0; index < 6; ++index)
      {
        this.mAIGroupService.DestroyGroup(ev.Entity);
      }

      if (ev.Entity.TryGetComponent(out AIGroupMemberComponent<Sim> _))
      {
        this.RemoveFromAIGroup(ev.Entity);
      }
      
      if (ev.Entity.TryGetComponent(out AreaOfEffectReferenceCountComponent activationMap))
      {
        BufferedSortedCollection<uint, AIGroupAbilityActivationMap> activations = activationMap.Values;

        for (uint index = 0; index < activations.Count; ++index)
        {
          this.mEntityProcess.RegisterForReaping(activations[index].ActivationGrid);
        }
      }
    }

    /// <summary>
    /// The group is created with the requested commander, type and members before its tree and
    /// targets are set, since those setters read the new group's components.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RequestCreateAIGroupEventHandler(RequestCreateAIGroupEvent ev)
    {
      Entity<Sim> aiGroup = this.mAIGroupService.CreateGroup(ev.Commander, ev.Type,
        ev.Members);

      // The group runs the requested tree, heads for the destination and attacks the target.
      this.mAIGroupService.SetGroupBehaviourTree(aiGroup, ev.BehaviourTreeAttributes);
      if (ev.Destination.TargetIsValid)
      {
        this.mAIGroupService.SetGroupMoveTarget(aiGroup, ev.Destination);
      }
      // When the target equals the destination, only the move target is set.
      if (ev.Target.TargetIsValid && ev.Target != ev.Destination)
      {
        this.mAIGroupService.SetGroupAttackTarget(aiGroup, ev.Target);
      }
    }

    /// <summary>
    /// Reaps the group and its activation grids through CleanAIGroups.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RequestDestroyAIGroupEventHandler(RequestDestroyAIGroupEvent ev)
    {
      this.CleanAIGroups(ev.Entity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void VitalTransactionCreatedEventHandler(VitalTransactionCreatedEvent<Sim> ev)
    {
      VitalComponent vitalComponent = ev.Entity.GetComponent<VitalComponent>();
      // Only a transaction that crosses the depletion threshold tears anything down: the entity's
      // activation grids and the entity are reaped, and so is every descendant with an ability
      // target component.
      if (!ev.IsCrossingDepletionThreshold)
      {
        return;
      }

      this.CleanAIGroups(ev.Entity);
      this.RemoveAIAbilityTargetComponent(ev.Entity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AIAssignedAbilityTransitionEventHandler(AIAssignedAbilityTransitionEvent ev)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AICommanderCreatedEventHandler(AICommanderCreatedEvent ev)
    {
      // The AI slot's commander gets its AI: it leads its units as a group.
      CommanderInitializer<Sim>.InitializeAICommander(ev.Entity, this.mEntityProcess);

      // The walk starts at the created entity itself, so it is its own commander if it carries a
      // CommanderComponent; if no ancestor has one, commander ends as null and SetParent receives
      // null.
      Entity<Sim> commander = ev.Entity;
      while (commander != null && commander.HasComponent<CommanderComponent<Sim>>() == false)
      {
        commander = commander.Parent;
      }

      // Health potential fields are added only until there are MaxTeamCount; fields already
      // present are kept, so a second event for the same entity adds none.
      Collection<Entity<Sim>> healthMaps = ev.Entity.GetComponent<AIGroupMemberComponent<Sim>>().HealthPotentialFields;
      
      while (healthMaps.Count < EntityConstants.MaxTeamCount)
      {
        Entity<Sim> healthPotentialFieldEntity = mEntityProcess.CreateEntity(EntityOf.HealthPotentialFieldEntity);
        
        healthPotentialFieldEntity.SetParent(commander);
        
        healthMaps.Add(healthPotentialFieldEntity);
      }
      // The tree is attached last, after the commander's fields exist.
      AddBehaviourTreeComponent(ev.Entity);
    }

    /// <summary>
    /// Requires the event entity to carry an AIAssignedAbilityTransitionComponent and an
    /// AreaOfEffectReferenceCountComponent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AIGroupAbilityRemovedEventHandler(AIGroupAbilityRemovedEvent ev)
    {
      AIAssignedAbilityTransitionComponent transitionComponent
        = ev.Entity.GetComponent<AIAssignedAbilityTransitionComponent>();

      // Maps left by the last Added event are activated, each one without a target taking the
      // event entity; this list is not cleared here, only in the Added handler.
      for (uint index = 0; index < this.mAbilitiesToAdd.Count; ++index)
      {
        if (this.mAbilitiesToAdd[index].Target == default)
        {
          this.mAbilitiesToAdd[index].Target = ev.Entity;
        }

        transitionComponent.Activate(this.mAbilitiesToAdd[index]);
      }

      this.mAbilitiesToRemove.Clear();

      AreaOfEffectReferenceCountComponent activeAoe
        = ev.Entity.GetComponent<AreaOfEffectReferenceCountComponent>();

      BufferedSortedCollection<uint, AIGroupAbilityActivationMap> aoeValues = activeAoe.Values;

      // Only area abilities whose activation grid is the event's group member are removed, and the
      // influences on their health and attack grids are disposed.
      for (uint index = 0; index < aoeValues.Count; ++index)
      {
        AIGroupAbilityActivationMap aiGroupActivationMap = aoeValues[index];

        if (ev.GroupMember == aiGroupActivationMap.ActivationGrid)
        {
          this.mAbilitiesToRemove.Add(aiGroupActivationMap);

          aiGroupActivationMap.ActivationGrid.GetComponent<HealthPotentialFieldComponent>().InfluenceMap
            .ForEachInfluence((key, influence) => influence.Dispose());
          aiGroupActivationMap.ActivationGrid.GetComponent<AttackGridComponent>().InfluenceMap
            .ForEachInfluence((key, influence) => influence.Dispose());
        }
      }

      // Each removed map goes out as an ability event through ModifyAbilityForGoup.
      for (uint index = 0; index < this.mAbilitiesToRemove.Count; ++index)
      {
        this.mAIGroupService.ModifyAbilityForGoup(ev.Entity, mAbilitiesToRemove[index].Self,
          false);
      }
    }

    /// <summary>
    /// A member that is itself a commander changes nothing, not even the two shared lists.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AIGroupAbilityAddedEventHandler(AIGroupAbilityAddedEvent ev)
    {
      if (ev.GroupMember.HasComponent<CommanderComponent<Sim>>())
      {
        return;
      }

      AIAssignedAbilityTransitionComponent transitionComponent
        = ev.Entity.GetComponent<AIAssignedAbilityTransitionComponent>();

      // Maps left by the last Removed event are deactivated, each one without a target taking the
      // event entity.
      for (uint index = 0; index < this.mAbilitiesToRemove.Count; ++index)
      {
        if (this.mAbilitiesToRemove[index].Target == default)
        {
          this.mAbilitiesToRemove[index].Target = ev.Entity;
        }

        transitionComponent.Deactivate(this.mAbilitiesToRemove[index]);
      }
      
      this.mAbilitiesToAdd.Clear();

      AIGroupMemberComponent<Sim> memberComponent = ev.GroupMember.GetComponent<AIGroupMemberComponent<Sim>>();

      // Each slot is sorted by its flags. A null slot matches no case, because a type pattern
      // never matches null, and the first matching case wins: an ability with both
      // ConstantInitialManual and ConstantPersistentAutomaticAOE set takes its map from
      // InitialAbilityMaps like a manual one.
      for (uint index = 0; index < memberComponent.Abilities.Length; ++index)
      {
        AbilityAttributes abilityAttributes = memberComponent.Abilities[index]?.Self;
        AIGroupAbilityActivationMap aiGroupActivationMap;

        switch (abilityAttributes)
        {
          case AbilityAttributes abintalt when (abintalt & AbilityAttributes.ConstantInitialManual) != 0:
            aiGroupActivationMap
              = new AIGroupAbilityActivationMap((int) index, this.mGameAttributes.InitialAbilityMaps[abilityAttributes],
                abilityAttributes);

            this.mAbilitiesToAdd.Add(aiGroupActivationMap);
            
            break;
          
          case AbilityAttributes aoe when (aoe & AbilityAttributes.ConstantPersistentAutomaticAOE) != 0:
            // An area ability gets no activation delay and a single activation instead of a
            // configured map.
            aiGroupActivationMap = new AIGroupAbilityActivationMap((int)index, new InitialAbilityMap{ activationDelay = 0, remainingActivations = 1}, abilityAttributes);

            this.mAbilitiesToAdd.Add(aiGroupActivationMap);
            break;
          case AbilityAttributes key when (key & AbilityAttributes.LocalTargetSelf) != 0:
            aiGroupActivationMap
              = new AIGroupAbilityActivationMap((int) index, this.mGameAttributes.InitialAbilityMaps[abilityAttributes],
                abilityAttributes);

            this.mAbilitiesToAdd.Add(aiGroupActivationMap);
            break;
        }
      }
      
      // Each added map is then announced as an ability event for the group.
      for (uint index = 0; index < this.mAbilitiesToAdd.Count; ++index)
      {
        this.mAIGroupService.ModifyAbilityForGoup(ev.Entity, mAbilitiesToAdd[index].Self,
          true);
      }
    }
    #endregion
    
    #region Set-up and cell passes

    /// <summary>
    /// How many health potential fields a group keeps per team at most.
    /// </summary>
    public const int kGridMaxPoolSize = 16;

    /// <summary>
    /// Builds the scratch lists and caches the delegates once per processor, so the per-tick passes
    /// reuse them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public AIGroupProcessor()
      : base(SimProfilerCategory.AI, nameof(AIGroupProcessor))
    {
      this.mGroupMemberScratchpad = new Collection<Entity<Sim>>();
      this.mTargetFinderScratchpad = new Collection<Target<Sim>>();
      this.mInfluenceMapsScratchpad = new Collection<InfluenceMap<int>>();
      this.mEnemyCommanderCollectionScratchpad = new Collection<Entity<Sim>>();
      this.mAbilitiesToRemove = new Collection<AIGroupAbilityActivationMap>(kExpectedAbilityCount);
      this.mAbilitiesToAdd = new Collection<AIGroupAbilityActivationMap>(kExpectedAbilityCount);
      this.mIncreaseDefenseGridDelegate = this.IncrementDefenseGridCell;
      this.mIncreaseAbilityGridDelegate = this.IncreaseAbilityGrid;
      this.mProcessInfluenceMapsDelegate = this.ProcessInfluenceMaps;
      this.mProcessAIGroupDelegate = this.ProcessAIGroup;
      this.mNotifyGridsUpdatedDelegate = this.NotifyGridsUpdated;
      this.mProcessGridsDelegate = this.ProcessGrids;
      this.mCleanAIGroupsDelegate = this.CleanAIGroups;
    }

    /// <summary>
    /// The commander runs the tree of its AI's group ability activations (the first one that
    /// names a tree); a commander without one runs none.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddBehaviourTreeComponent(Entity<Sim> commander)
    {
      // Returns without a tree when the game attributes, the AI attributes or their activation
      // collection are missing.
      DolphinAIAttributes aiAttributes = this.mGameAttributes?.AIAttributes?.Value;
      if (aiAttributes?.AIGroupAbilityActivationAttributesCollection == null)
      {
        return;
      }

      // Scans the activation collections in order and stops at the first activation naming a tree;
      // the helper itself leaves an entity that already has a tree component unchanged.
      foreach (Reference<AIGroupAbilityActivationAttributes> activations in aiAttributes.AIGroupAbilityActivationAttributesCollection)
      {
        if (activations?.Value?.AbilityActivationCollection == null)
        {
          continue;
        }

        foreach (AIGroupAbilityActivationMap activation in activations.Value.AbilityActivationCollection)
        {
          AIBehaviourTreeAttributes behaviourTree = activation.BehaviourTreeAttributes?.Value;
          if (behaviourTree != null)
          {
            BehaviourTreeHelper.AddBehaviourTreeComponent(commander, behaviourTree);
            return;
          }
        }
      }
    }

    /// <summary>
    /// An ability cell gains one point each frame the map is updated.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private int IncreaseAbilityGrid(InfluenceMap<int> map, Carbon.Core.Grid.GridCellID cell, int value)
    {
      return InfluenceMapHelper.IncreaseAbilityGridValue(map, cell, value);
    }

    /// <summary>
    /// A defence cell starts at the height tier of the ground under it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private int InitializeDefenceMapCell(InfluenceMap<int> map, Carbon.Core.Grid.GridCellID cell, int value)
    {
      return (int)this.mHeightGridLayer.GetContent(cell).Height;
    }

    /// <summary>
    /// A cell loses one point each frame, down to nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private int DecreseCellValue(InfluenceMap<int> map, Carbon.Core.Grid.GridCellID cell, int value)
    {
      // Worked: 3 becomes 2, 0 stays 0, and -4 becomes 0.
      return value > 0 ? value - 1 : 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int IncrementDefenseGridCell(InfluenceMap<int> map, Carbon.Core.Grid.GridCellID cell, int value)
    {
      return InfluenceMapHelper.IncreaseDefenseGridValue(map, cell, value);
    }

    /// <summary>
    /// The targets the finder found that lie on the caster's map cells of influence are the
    /// ability's targets.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FindTargetsFromGrid(Entity<Sim> entity, AIAbilityTargetComponent targetFinderComponent,
      Collection<Target<Sim>> targets, AbilityAttributes ability)
    {
      // A null ability takes every target the finder holds; otherwise each target must pass
      // IsTargetValid for this entity.
      for (int i = 0; i < targetFinderComponent.Targets.Count; ++i)
      {
        Target<Sim> target = targetFinderComponent.Targets[i];
        if (ability == null || ability.IsTargetValid(entity, target))
        {
          targets.Add(target);
        }
      }
    }
    #endregion

    #region Interfaces

    /// <summary>
    /// At bind time mEntityProcess may still be null; in that case the helper only stores the
    /// services in its statics, and OnInitialize calls Initialize again with the process.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<BehaviourTreeProviderService<AIContext>>.Bind(BehaviourTreeProviderService<AIContext> service)
    {
      BehaviourTreeHelper.Initialize(this.mRequirementValidator, this.mEntityProcess, service, this.mTeamMap);
      this.mBehaviourTreeService = service;
    }

    /// <summary>
    /// Drops this process's entry from the helper; another simulation's entry, if one remains,
    /// becomes the helper's current state.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<BehaviourTreeProviderService<AIContext>>.Unbind(BehaviourTreeProviderService<AIContext> service)
    {
      BehaviourTreeHelper.Shutdown(this.mEntityProcess);
      this.mBehaviourTreeService = null;
    }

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
    void IUse<AIGroupService>.Bind(AIGroupService service)
    {
      this.mAIGroupService = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<AIGroupService>.Unbind(AIGroupService service)
    {
      this.mAIGroupService = null;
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
      // Only the requirement validator is taken from the map's services.
      this.mRequirementValidator = service.GetService<SimRequirementValidator>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<RTSGameMap>.Unbind(RTSGameMap service)
    {
      this.mRequirementValidator = null;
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
  }
}
