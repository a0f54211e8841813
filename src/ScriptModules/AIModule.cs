/*
 * Exposes AI group control to Lua scripts as the "ai" module: each exported method hands its
 * arguments to the bound AIGroupService and returns whatever the service gives back. Services
 * arrive through the IUse Bind and Unbind calls, which set and clear the fields, so the exports
 * work only between a Bind and its matching Unbind. The group entity returned by CreateGroup is
 * the handle that the other group calls take.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Exceptions;
using Carbon.Core.Services;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Concepts;
using Carbon.Simulation.Data;
using Carbon.Simulation.EntityComponent;


namespace Carbon.Simulation.ScriptModules
{
    public class AIModule : Module, IUse<AIGroupService>, IUse<EntityProcess<Sim, SimCreationPayload>>
    {
        private const string kActionModuleName = "ai";
        private AIGroupService mAIGroupService;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// Every GetGroupMembers call shares this one instance: the service fills it and the method
        /// returns it, so a result a script holds is the same object the next call fills.
        /// </summary>
        private readonly Collection<Entity<Sim>> mGroupMemberScratchpad = new Collection<Entity<Sim>>();

        public override string ModuleName => kActionModuleName;

        /// <summary>
        /// NoInlining keeps the JIT from inlining this bind method; the same attribute marks the
        /// three that follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<AIGroupService>.Bind(AIGroupService service)
        {
            mAIGroupService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<AIGroupService>.Unbind(AIGroupService service)
        {
            mAIGroupService = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
        {
            mEntityProcess = null;
        }


        #region AI Group
        [LuaExport]
        public Entity<Sim> CreateGroup(LuaTable memberTable)
        {
            // The Lua member table goes to the service unchanged.
            return mAIGroupService.CreateGroup(memberTable);
        }

        [LuaExport]
        public void DestroyGroup(Entity<Sim> aiGroup)
        {
            mAIGroupService.DestroyGroup(aiGroup);
        }

        [LuaExport]
        public void AddToGroup(Entity<Sim> aiGroup, LuaTable memberTable)
        {
            mAIGroupService.AddToGroup(aiGroup, memberTable);
        }

        [LuaExport]
        public void RemoveFromGroup(Entity<Sim> aiGroup, LuaTable memberTable)
        {
            mAIGroupService.RemoveFromGroup(aiGroup, memberTable);
        }

        /// <summary>
        /// Issued with OrderQueueOption.ClearAndEnqueue, so the move starts a fresh command chain instead
        /// of extending the group's current one.
        /// </summary>
        [LuaExport]
        public void GroupMove(Entity<Sim> aiGroup, Target<Sim> destination)
        {
            mAIGroupService.AddCommandToGroup(aiGroup, destination, MoveOrderType.BasicMove, OrderQueueOption.ClearAndEnqueue);
        }

        /// <summary>
        /// Like GroupMove, this clears the group's queued orders before issuing the order, but the
        /// order is an attack-move.
        /// </summary>
        [LuaExport]
        public void GroupAttackMove(Entity<Sim> aiGroup, Target<Sim> destination)
        {
            mAIGroupService.AddCommandToGroup(aiGroup, destination, MoveOrderType.AttackMove, OrderQueueOption.ClearAndEnqueue);
        }

        [LuaExport]
        public void GroupStop(Entity<Sim> aiGroup)
        {
            mAIGroupService.StopGroup(aiGroup);
        }

        [LuaExport]
        public void ModifyAbilityForGoup(Entity<Sim> aiGroup, AbilityAttributes abilityAttributes, bool enable)
        {
            mAIGroupService.ModifyAbilityForGoup(aiGroup, abilityAttributes, enable);
        }

        [LuaExport]
        public Collection<Entity<Sim>> GetGroupMembers(Entity<Sim> aiGroup)
        {
            mAIGroupService.GetGroupMembers(aiGroup, mGroupMemberScratchpad);
            return mGroupMemberScratchpad;
        }
        #endregion


    }
}
