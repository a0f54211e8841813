/*
 * Offers one static method per reporting point of the tactical code, each taking a reporter
 * object, the team or commander involved and the values of that point. The bodies are empty, so a
 * call changes none of its arguments and returns nothing, and adding or removing calls leaves the
 * simulation unchanged.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the tactical processor reports while it decides: nothing the simulation keeps (the
    /// reporter collects it for debugging).
    /// </summary>
    public static class TacticalManagementDiagnosticsUtility
    {
        /// <summary>
        /// The reporter is typed as object, so any reporter can be passed, including null, which no
        /// method here dereferences.
        /// </summary>
        public static void LogChooseAttackWaveExit(object reporter, Team<Sim> team) { }
        public static void LogReturnToBaseStart(object reporter, Team<Sim> team) { }
        public static void LogReturnToBaseAttackWave(object reporter, Team<Sim> team, int attackWaveIndex) { }
        public static void LogReturnToBaseActions(object reporter, Team<Sim> team, int attackWaveIndex, Entity<Sim> commanderEntity, int targetsCount, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseFailedNoTargets(object reporter, Team<Sim> team, int attackWaveIndex, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseActionsFallbackEntityIdle(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity) { }
        public static void LogReturnToBaseActionsAttackMove(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, Entity<Sim> groupMemberEntity, Entity<Sim> attackMoveTarget) { }
        public static void LogTargetPriorityChange(object reporter, Team<Sim> team, string newOrder) { }
        public static void LogResourceNode(object reporter, Entity<Sim> commander, int resourceNodeCount) { }
        public static void LogResourceNodeExit(object reporter, Entity<Sim> commander) { }
        /// <summary>
        /// The dictionary is taken by reference and left untouched, so the caller still owns it and
        /// may reuse it.
        /// </summary>
        public static void LogOrderHarvest(object reporter, Team<Sim> team, Entity<Sim> commanderEntity, AIResourceNode selectedNode, System.Collections.Generic.Dictionary<string, object> dictionary) { }
    }
}
