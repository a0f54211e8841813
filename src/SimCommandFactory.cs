/*
 * Keeps one object pool per command type and hands out pooled simulation commands. For each
 * command type an Initialize method registers its pool, creating the shared dictionary on first
 * use, a Create method takes a command from that pool, sets its owner and fills its fields through
 * Setup, and a Shutdown method removes the pool. Create needs the pool registered, since the
 * dictionary indexer throws for a missing type, and a second Initialize for a type before its
 * Shutdown throws because Dictionary.Add rejects duplicate keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Collections;
using Carbon.Core.Log;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class SimCommandFactory
    {
        /// <summary>
        /// Keyed by the exact command type; null until the first Initialize call creates it.
        /// </summary>
        private static Dictionary<Type, IObjectPool> sCommandPools;
        /// <summary>
        /// Recreated empty by the ability and autocast initializers, discarding any earlier
        /// contents.
        /// </summary>
        private static Dictionary<Type, Collection<object>> sCommandCondensers;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeBroadcastMapPingCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            // Dictionary.Add throws if this type is already registered, so calling this twice
            // without ShutdownBroadcastMapPingCommand in between fails.
            sCommandPools.Add(typeof(BroadcastMapPingCommand), new PerTypeObjectPool<BroadcastMapPingCommand>(4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownBroadcastMapPingCommand()
        {
            // Removing a type that is not registered does nothing, but the dictionary must exist,
            // so some Initialize call has to have run.
            sCommandPools.Remove(typeof(BroadcastMapPingCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateBroadcastMapPingCommand(Entity<Sim> fromCommander, MapPingType type, Vector3 atPosition)
        {
            var command = Create<BroadcastMapPingCommand>(fromCommander);
            command.Setup(type, atPosition);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeExecuteScriptCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            sCommandPools.Add(typeof(ExecuteScriptCommand), new PerTypeObjectPool<ExecuteScriptCommand>(4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownExecuteScriptCommand()
        {
            sCommandPools.Remove(typeof(ExecuteScriptCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateExecuteScriptCommand(Entity<Sim> commanderOwner, string scriptToRun)
        {
            var command = Create<ExecuteScriptCommand>(commanderOwner);
            command.Setup(scriptToRun);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeRequestSkipNISCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            // Registers the RequestCompleteNISPlaybackCommand pool that
            // CreateRequestCompleteNISPlaybackCommand draws from.
            sCommandPools.Add(typeof(RequestCompleteNISPlaybackCommand), new PerTypeObjectPool<RequestCompleteNISPlaybackCommand>(4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownRequestSkipNISCommand()
        {
            sCommandPools.Remove(typeof(RequestCompleteNISPlaybackCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateRequestCompleteNISPlaybackCommand(Entity<Sim> fromCommander, bool NISSkipped)
        {
            var command = Create<RequestCompleteNISPlaybackCommand>(fromCommander);
            // Setup receives whether the NIS was skipped.
            command.Setup(NISSkipped);
            return command;
        }

        /// <summary>
        /// Shared path of every typed factory: fetches the pool by the command's type, which throws
        /// KeyNotFoundException when that type was never initialized or has been shut down, then
        /// gives the command its owner before the caller's Setup fills the rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static TSimCommand Create<TSimCommand>(Entity<Sim> owner) where TSimCommand : SimCommandBase, new()
        {
            var command = sCommandPools[typeof(TSimCommand)].GetObject<TSimCommand>();
            command.Initialize(owner);
            return command;
        }

        /// <summary>
        /// Takes a command by a runtime Type rather than a type argument and gives it
        /// Entity&lt;Sim&gt;.None as owner; no Setup is called, so its own fields are left as the
        /// pool hands them out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateNonInitialized(Type type)
        {
            var command = (SimCommandBase)sCommandPools[type].GetObject(type);
            command.Initialize(Entity<Sim>.None);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePlayerQuitCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            } 
            
            sCommandPools.Add(typeof(PlayerQuitCommand), new PerTypeObjectPool<PlayerQuitCommand>(4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPlayerQuitCommand()
        {
            sCommandPools.Remove(typeof(PlayerQuitCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreatePlayerQuitCommand(Entity<Sim> commander)
        {
            PlayerQuitCommand command = Create<PlayerQuitCommand>(commander);
            // Commands made here always carry the PlayerQuit reason.
            command.Setup(PlayerQuitCommand.QuitReason.PlayerQuit);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeCancelProductionCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            sCommandPools.Add(typeof(CancelProductionCommand), new PerTypeObjectPool<CancelProductionCommand>(4));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownCancelProductionCommand()
        {
            sCommandPools.Remove(typeof(CancelProductionCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateCancelProductionCommand(Entity<Sim> commander, Entity<Sim> producer, int itemID, Tag tag)
        {
            var command = Create<CancelProductionCommand>(commander);
            command.Setup(producer, itemID, tag);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeToggleAutocastAbilityCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            sCommandPools.Add(typeof(ToggleAutocastAbilityCommand), new PerTypeObjectPool<ToggleAutocastAbilityCommand>(4));
            sCommandCondensers = new Dictionary<Type, Collection<object>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownToggleAutocastAbilityCommandPool()
        {
            sCommandPools.Remove(typeof(ToggleAutocastAbilityCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateToggleAutocastAbilityCommand(Entity<Sim> commander, AbilityAttributes ability, Collection<Entity<Sim>> casterEntities, bool activateAutocast)
        {
            var command = Create<ToggleAutocastAbilityCommand>(commander);
            command.Setup(ability, casterEntities, activateAutocast);
            return command;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeAbilityCommand()
        {
            if (sCommandPools == null)
            {
                sCommandPools = new Dictionary<Type, IObjectPool>();
            }

            sCommandPools.Add(typeof(AbilityCommand), new PerTypeObjectPool<AbilityCommand>(4));
            sCommandCondensers = new Dictionary<Type, Collection<object>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownAbilityCommand()
        {
            sCommandPools.Remove(typeof(AbilityCommand));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimCommandBase CreateAbilityCommand(Entity<Sim> commander, AbilityAttributes ability,
                                                           Collection<Entity<Sim>> casterEntities, Collection<Target<Sim>> targets, OrderQueueOption queueOption)
        {
            var command = Create<AbilityCommand>(commander);
            command.Setup(ability, casterEntities, targets, queueOption);
            return command;
        }
    }
}
