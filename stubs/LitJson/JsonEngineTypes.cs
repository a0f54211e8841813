// Stands in for the absent engine: how the project's LitJson fork writes and reads the engine's value types.
// A Real is its exact Q32.32 raw value, a Suid its number, a vector or heading an object of those; an entity
// handle is written with its id and read back as no entity, since a handle does not outlive its session.
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace LitJson
{
    public static class JsonEngineTypes
    {
        [ModuleInitializer]
        internal static void Register()
        {
            JsonMapper.RegisterExporter<Real>((value, writer) => writer.Write(value.RawValue));
            JsonMapper.RegisterImporter<int, Real>(raw => Real.FromRawValue(raw));
            JsonMapper.RegisterImporter<long, Real>(Real.FromRawValue);

            JsonMapper.RegisterExporter<Suid>((value, writer) => writer.Write(value.Value));
            JsonMapper.RegisterImporter<int, Suid>(number => new Suid((uint)number));
            JsonMapper.RegisterImporter<long, Suid>(number => new Suid((uint)number));

            JsonMapper.RegisterExporter<Vector3>((value, writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("X");
                writer.Write(value.X.RawValue);
                writer.WritePropertyName("Y");
                writer.Write(value.Y.RawValue);
                writer.WritePropertyName("Z");
                writer.Write(value.Z.RawValue);
                writer.WriteObjectEnd();
            });

            JsonMapper.RegisterExporter<Orientation2>((value, writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("Angle");
                writer.Write(value.Angle.RawValue);
                writer.WriteObjectEnd();
            });
        }

        // Called once per entity type, when its handle type is first used.
        public static void RegisterEntity<TEntity>() where TEntity : EntityType
        {
            JsonMapper.RegisterExporter<Entity<TEntity>>((value, writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("EntityId");
                writer.Write(value.Id);
                writer.WriteObjectEnd();
            });
        }
    }
}
