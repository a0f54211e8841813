/*
 * Extension methods that write and read simulation values (frame numbers, command IDs, Suid values
 * and Type references) on the Carbon binary streams as 32-bit integers or strings. Each Read
 * method reads what its matching Write method wrote, so a reader must call them in the same order
 * the writer did.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Components;

namespace Carbon.Simulation
{
  public static class BinaryStreamExtensions
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteSimFrameNumber(this BinaryStreamWriter writer, SimFrameNumber value)
    {
      // The frame number is written as a signed 32-bit int, and ReadSimFrameNumber casts the same
      // four bytes back to uint.
      writer.WriteInt32((int)value.Value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SimFrameNumber ReadSimFrameNumber(this BinaryStreamReader reader)
    {
      int value = reader.ReadInt32();

      return new SimFrameNumber((uint)value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteSimCommandID(this BinaryStreamWriter writer, ID<SimCommandBase> value)
    {
      writer.WriteInt32(value.Value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ID<SimCommandBase> ReadSimCommandID(this BinaryStreamReader reader)
    {
      int value = reader.ReadInt32();

      return new ID<SimCommandBase>(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteSuid(this BinaryStreamWriter writer, Suid suid)
    {
      writer.WriteUInt32(suid.Value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Suid ReadSuid(this BinaryStreamReader reader)
    {
      uint value = reader.ReadUInt32();

      return new Suid(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteType(this BinaryStreamWriter writer, Type type)
    {
      // A null type is written as an empty string, which ReadType turns back into null.
      writer.WriteString(type != null ? type.AssemblyQualifiedName : string.Empty);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Type ReadType(this BinaryStreamReader reader)
    {
      string typeName = reader.ReadString();

      // Type.GetType returns null when the assembly-qualified name cannot be resolved, so an
      // unresolvable type also reads back as null.
      return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
    }
  }
}
