using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Log;
using Carbon.Simulation.Commands;
using Carbon.Core.Math;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class BroadcastMapPingCommand : SimCommandBase<BroadcastMapPingCommand>
    {
        public MapPingType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Vector3  AtPosition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(MapPingType type, Vector3 atPosition)
        {
            Type = type;
            AtPosition = atPosition;

            CommandContext = SimCommandContext.SimOnly | SimCommandContext.TimeCritical;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            Team team = sim.Commanders[GetCommanderOwner()].GetOwnerTeam();
            if(team.PingAccessor != null)
            {
                team.PingAccessor.SpawnMapPing(Type, AtPosition);
                if(sim.IsServer)
                    sim.IOService.SendToOthersCommand(GetCommanderOwner(), this);
            }

            ReleaseSelf();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, 
                                                       ICommanderInteractionProvider<TPresEntity> allowedInteractions,
                                                       EntityMap<Sim, TPresEntity> entityMap)
        {
            return GetSimCommander() == CommanderDeviceController.LocalSelectedCommander;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return GetSimCommander().IsSimulationVisible();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            Type = reader.ReadEnum<MapPingType>();
            AtPosition = reader.ReadVector3();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteEnum(Type);
            writer.Write(AtPosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            return 0;
        }
    }
}
