using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using static Carbon.Core.Log.LogCategories;
using static Carbon.Simulation.AbilityHelper;
using static Carbon.Simulation.TargetingHelper;

namespace Carbon.Simulation
{
    public class InfrastructureManagerProcessor : SimProcessorBase,
        IUse<GameAttributes>,
        IUse<ReporterService>
    {
        private SimulationBase mSimulation;
        private GameAttributes mGameAttributes;
        private ReporterService mReporterService;

        private const int kMaxCommanders = 8;
        private const int kMaxTasks = 50;
        private Collection<Entity<Sim>> mCasterScratchPad;
        private Collection<TaskBase<InfrastructureTaskType>> mTaskScratchPad;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessInfrastructureManagerDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InfrastructureManagerProcessor()
            : base(SimProfilerCategory.AI, nameof(InfrastructureManagerProcessor))
        {
            mCasterScratchPad = new Collection<Entity<Sim>>(kMaxTasks);
            mTaskScratchPad = new Collection<TaskBase<InfrastructureTaskType>>(kMaxTasks);
            mProcessInfrastructureManagerDelegate = ProcessInfrastructureManager;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mTaskScratchPad = null;
            base.OnShutdown(entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess,
            IConsistencyRecord consistencyRecord)
        {
            entityProcess.EntitySystem.Query().HasAll<InfrastructureManagerComponent>().Do(
                mProcessInfrastructureManagerDelegate, consistencyRecord);
            Assert(entityProcess.EntitySystem.Query().HasAll<InfrastructureManagerComponent>().ToArray().Length < kMaxCommanders,
                "Should only have at most the maximum number of commanders allowed in this sim");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInfrastructureManager(Entity<Sim> commanderEntity, IConsistencyRecord consistencyRecord)
        {
#if DEBUG
            InfrastructureManagerComponent commanderComponent =
                commanderEntity.GetComponent<InfrastructureManagerComponent>();
            Assert(commanderComponent != null, "The commander componenet must not be invalid to reach processing");
#endif

            TaskBase<InfrastructureTaskType> bestTask;
            TaskList<InfrastructureTaskType> bestTaskList;
            DetermineBestTask(
                commanderEntity,
                out bestTask,
                out bestTaskList);

            if (bestTask == null)
            {
#if DEBUG
                if (commanderEntity.GetComponent<Commander<Sim>>().SlotID == 1)
                {
                    LogCategory(LogFilter.Debug, "Task Debug", $"No valid tasks for commander");
                }
#endif

                commanderEntity.SendEvent(
                    NonexistentChamberAssignmentCommandEvent.GetEvent(commanderEntity));
                return;
            }
#if DEBUG
            if (commanderEntity.GetComponent<Commander<Sim>>().SlotID == 1)
            {
                LogCategory(LogFilter.Debug, "Task Debug", $"Found {bestTask.CasterCount} valid casters at priority {bestTask.TaskPriority} for Targets" +
                    $" {bestTask.PrintTargets()} for ability {commanderEntity.GetComponent<InfrastructureManagerComponent>().CurrentUITaskPanelBlueprint.AbilityID}");
            }
#endif
            // Perform the best ability
            PerformBestTask(commanderEntity, bestTask, bestTaskList);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetermineBestTask(Entity<Sim> commanderEntity,
            out TaskBase<InfrastructureTaskType> bestTask,
            out TaskList<InfrastructureTaskType> bestTaskList)
        {
            mTaskScratchPad.Clear();
            InfrastructureManagerComponent infrastructureManager = commanderEntity
                .GetComponent<InfrastructureManagerComponent>();

            bestTask = null;
            TaskList<InfrastructureTaskType> bestTaskFromList =
                infrastructureManager.GetBestValidTaskListsInOrder(p => TaskIsValid(commanderEntity, p.SelectedTask), ref bestTask);
            if (bestTaskFromList == null)
            {
#if DEBUG
                if (commanderEntity.GetComponent<Commander<Sim>>().SlotID == 1)
                {
                    LogCategory(LogFilter.Debug, "Task Debug", $"No list found with a valid task");
                }
#endif
            }
            bestTaskList = bestTaskFromList;
            if (bestTask == null)
            {
                if (commanderEntity.GetComponent<UnitySelectionComponent>() == null)
                {
                    LogCategory(LogFilter.Info, "Player", $"{commanderEntity.GetComponent<Commander<Sim>>().PlayerName}({commanderEntity}) " +
                        $"did not have the selection component");
                }
                else if (commanderEntity.GetComponent<UnitySelectionComponent>().SelectedCount <= 0)
                {
                    LogCategory(LogFilter.Info, "Player", $"{commanderEntity.GetComponent<Commander<Sim>>().PlayerName}({commanderEntity}) " +
                        $"had no selected tasks count of {commanderEntity.GetComponent<UnitySelectionComponent>().SelectedCount}");
                }

                bestTaskList = null;
                bestTask = new InfrastructureInvocationTask(
                    new InfrastructureTaskList(false, 1, "TestOps"),
                    new TaskInvocationInfo<InfrastructureTaskType>(InfrastructureTaskType.NonexistentChamberAssignment)
                );
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PerformBestTask(Entity<Sim> commanderEntity, TaskBase<InfrastructureTaskType> bestTask,
            TaskList<InfrastructureTaskType> bestTaskList)
        {
            commanderEntity.SendEvent(PerformTaskTransientEvent.GetEvent(
                bestTask.Targets,
                commanderEntity,
                bestTask.CasterCount));
            // remove task
            bestTaskList?.RemoveTask(bestTask);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TaskIsValid(Entity<Sim> commanderEntity, TaskBase<InfrastructureTaskType> task)
        {
            // DEBUG: List all reasons why we find a task invalid
            bool verbose = false;

            Assert(mCasterScratchPad.Length <= 0, "Caster collection was not properly cleared");

            for (int i = 0; i < task.Casters.Length; ++i)
            {
                if (ValidateCasterForTask(task.Casters[i], commanderEntity, task.Targets, task.AbilityAttributes))
                {
                    // Consume found casters
                    mCasterScratchPad.Add(task.Casters[i]);

                    // Determine number of required casters for task
                    ConsistencyCheck(task.Targets.Length == task.Casters.Length,
                        "This is the wrong task for the given commander as there are not an adequate number of Casters");

                    // Build a Command for each target, caster combination
                    for (int j = 0; j < task.AbilityAttributes.CasterCount; ++j)
                    {
                        // Send command
                        commanderEntity.SendEvent(CommandEvent.GetEvent(
                            commanderEntity,
                            mCasterScratchPad[j],
                            task.Targets[j],
                            task.AbilityAttributes.AbilityID));
                    }
                    mCasterScratchPad.Clear();
                }
            }

            if (mCasterScratchPad.Length <= 0)
            {
#if DEBUG
                if (verbose)
                {
                    LogCategory(LogFilter.Debug, "TASK", commanderEntity + ": Failed Validation on ability " + task.AbilityAttributes.AbilityID);
                }
#endif

                // Clear out the leftover bits
                mCasterScratchPad.Clear();

                return false;
            }

#if DEBUG
            if (verbose) LogCategory(LogFilter.Debug, "TASK", "Found " + mCasterScratchPad.Length + " applicable casters.");
#endif

            // Clear out the leftover bits
            mCasterScratchPad.Clear();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateCasterForTask(Entity<Sim> caster,
            Entity<Sim> commanderEntity,
            Collection<Target<Sim>> targets,
            AbilityAttributes abilityAttributes)
        {
            // DEBUG: List all reasons why we find a task invalid
            bool verbose = false;

            // See if we are on CD
            AbilityCollectionComponent cooldownComponent = caster.GetComponent<AbilityCollectionComponent>();
            if (cooldownComponent.HasCooldown(AbilityID.NoAbility))
            {
#if DEBUG
                if (verbose) LogCategory(LogFilter.Debug, "TASK", "Caster was on cooldown for ability " + abilityAttributes.AbilityID);
#endif
                return false;
            }

            // Permit the upgrade
            if (abilityAttributes.TargetTag == EntityTag.SimTagNone &&
                abilityAttributes.EffectProcessType == EffectProcessType.Immediate)
            {
#if DEBUG
                if (verbose) LogCategory(LogFilter.Debug, "TASK", "Permitting ChamberUpgrade without caster validation.");
#endif
                return true;
            }

            if (abilityAttributes.AbilityID == AbilityID.SpawnUnit)
            {
                return true;
            }

            if (abilityAttributes.AbilityID == AbilityID.ReconfigureChamberToBuilding)
            {
                if(caster == commanderEntity && caster.GetComponent<EntityInitializationComponent<Sim>>().Blueprint.Name == abilityAttributes.TargetKey)
                {
                    return false;
                }
            }
            else if(abilityAttributes.AbilityID == AbilityID.ChamberUpgradeBlueprintTier1Ability1 ||
                abilityAttributes.AbilityID == AbilityID.ChamberUpgradeBlueprintTier1Ability2 ||
                abilityAttributes.AbilityID == AbilityID.ChamberUpgradeBlueprintTier1Ability3)
            {
                if (caster == targets[0].TargetEntity)
                {
                    return false;
                }
            }

            // Validate target
            if (abilityAttributes.TargetTag != EntityTag.SimTagNone)
            {
                if (!abilityAttributes.TargetTag.HasFlag(targets[0].TargetEntity.GetComponent<TagComponent<Sim>>().Tag))
                {
                    return false;
                }
            }

            return true;
        }
        #region Boilerplate Processor Infrastructure
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            mGameAttributes = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Bind(ReporterService service)
        {
            mReporterService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ReporterService>.Unbind(ReporterService service)
        {
            mReporterService = null;
        }
        #endregion
    }
}
