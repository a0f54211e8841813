/*
 * Holds a snapshot of payload-mode state as two lists of plain records. One list has a record per
 * payload with its start and end nodes, position and end node index. The other has a record per
 * node with threatened and captured flags and an index. PayloadModeState creates both collections
 * once in its constructor. Clone replaces their contents with another instance's, and Release
 * empties them, so one instance can carry many snapshots in turn, as the game mode state events
 * do.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation
{
    /// <summary>
    /// The fields are readonly, so a record cannot change once built. Records are structs, so
    /// copying one copies its values.
    /// </summary>
    public struct PayloadModePayloadState
    {
        public readonly Entity<Sim> Payload;

        public readonly Entity<Sim> StartNode;

        public readonly Entity<Sim> EndNode;

        public readonly Vector3 PayloadPosition;

        public readonly int EndNodeIndex;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PayloadModePayloadState(Entity<Sim> payload, Entity<Sim> startNode, Entity<Sim> endNode, Vector3 payloadPosition, int endNodeIndex)
        {
            Payload = payload;
            StartNode = startNode;
            EndNode = endNode;
            PayloadPosition = payloadPosition;
            EndNodeIndex = endNodeIndex;
        }
    }

    /// <summary>
    /// A node record is filled once through its constructor, like the payload record.
    /// </summary>
    public struct PayloadModeNodeState
    {
        public readonly Entity<Sim> Node;

        public readonly bool Threatened;

        public readonly bool Captured;

        public readonly int Index;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PayloadModeNodeState(Entity<Sim> node, bool threatened, bool captured, int index)
        {
            Node = node;
            Threatened = threatened;
            Captured = captured;
            Index = index;
        }
    }
    
    public class PayloadModeState : GameModeState
    {
        private const int kExpectedNumPayloads = 6;
        
        private const int kExpectedNumNodes = 6;
        
        private static Dictionary<Entity<Sim>, int> sEntityIndexMapScratchpad;

        private Collection<PayloadModePayloadState> mPayloads;

        private Collection<PayloadModeNodeState> mNodes;
        
        public Collection<PayloadModePayloadState> Payloads
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mPayloads; }
        }

        public Collection<PayloadModeNodeState> Nodes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mNodes; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Clone(GameModeState toClone)
        {
            // Copies into this instance's own collections, so the source can change or be
            // released afterwards.
            PayloadModeState other = (PayloadModeState)toClone;
            // Clearing first makes the result an exact copy of the source rather than an append to
            // earlier contents. AddRange copies the struct records, so the two states share no
            // record.
            mPayloads.Clear();
            mPayloads.AddRange(other.mPayloads);
            mNodes.Clear();
            mNodes.AddRange(other.mNodes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Release()
        {
            // The collections stay allocated, so the instance can be filled again by a later
            // Clone.
            mPayloads.Clear();
            mNodes.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateState(LuaTable payloads, LuaTable destinationNodes)
        {
            throw null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PayloadModeState()
        {
            // These collections are created only here, so Clone and Release always find them
            // present.
            mPayloads = new Collection<PayloadModePayloadState>(kExpectedNumPayloads);
            mNodes = new Collection<PayloadModeNodeState>(kExpectedNumNodes);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static PayloadModeState()
        {
            sEntityIndexMapScratchpad = new Dictionary<Entity<Sim>, int>(kExpectedNumNodes);
        }
    }
}
