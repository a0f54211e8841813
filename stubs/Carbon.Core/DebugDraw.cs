// Stands in for the absent engine: the host's debug drawing service; it draws and records nothing.
using System;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core
{
    public class DebugDraw
    {
        public static void Arrow(Vector3 from, Vector3 to, params int[] style) { }

        public static void Arrow(Vector3 at, params int[] style) { }

        public static void Line(Vector3 from, Vector3 to, params int[] style) { }

        public DebugDrawContext CreateScopedDrawContext() => default;

        public DebugDrawContext Profile(Name label) => default;
    }

    public readonly struct DebugDrawContext : IDisposable
    {
        public void DrawCircle(Vector3 centre, Real radius, Real lineWidth, uint colour) { }

        public void DrawRect(Vector3 centre, Orientation2 direction, Real length, Real width, Real lineWidth, uint colour) { }

        public void DrawCone(Vector3 apex, Orientation2 direction, Real length, Real angle, Real lineWidth, uint colour) { }

        public void Dispose() { }
    }
}
