/*
 * Serializable simulation command that ends the game with a given winning entity, either by
 * surrender or normally. Setup fills the two fields before sending, and Execute posts
 * SurrenderGameOver or GameOverEvent to match. OnWrite and OnRead move the winner and then the
 * surrender flag in the same order, and the checksum combines the type's name hash with both
 * values.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class EndGameCommand : SimCommandBase<EndGameCommand>
    {
        public Entity<Sim> WinningEntity;
        public bool IsSurrender;

        [System.Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public EndGameCommand()
        {
            WinningEntity = Entity<Sim>.None;
        }

        public void Setup(Entity<Sim> winningEntity, bool isSurrender)
        {
            WinningEntity = winningEntity;
            IsSurrender = isSurrender;
        }

        public override void Execute(SimulationBase sim)
        {
            // For example, IsSurrender true with winner W posts SurrenderGameOver for W, while
            // false posts GameOverEvent for W.
            if (IsSurrender)
            {
                sim.Post(SurrenderGameOver.GetEvent(WinningEntity));
            }
            else
            {
                sim.Post(GameOverEvent.GetEvent(WinningEntity));
            }
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return Owner.IsValid;
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            // Checks that the owner maps to a valid presentation entity; the winning entity itself
            // is not validated here or in ValidateSim.
            return entityMap[Owner].IsValid;
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
            WinningEntity = reader.ReadEntity<Sim>();
            IsSurrender = reader.ReadBoolean();
        }

        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteEntity(WinningEntity);
            writer.WriteBoolean(IsSurrender);
        }

        protected override int OnGetChecksum()
        {
            return Checksum.Combine(ReflectionTypeHelpers.GetType<EndGameCommand>.kFullNameHashCode,
                                    WinningEntity.GetHashCode(),
                                    IsSurrender.GetHashCode());
        }
    }
}
