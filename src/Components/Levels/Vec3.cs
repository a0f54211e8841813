/*
 * Holds a three-component float value as a serializable struct, with X, Y and Z properties that
 * read and write their backing fields directly.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.IO.Streams;
using Carbon.Core.Pipeline;
using Carbon.Core.Technical;
using Carbon.Math;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Components.Levels {
    /// <summary>
    /// Serializable lets runtime serializers include the private fields; because Vec3 is a struct,
    /// assigning it copies all three components.
    /// </summary>
    [Serializable]
    public struct Vec3 {
        private float mX;
        private float mY;
        private float mZ;

        public float X {
            [MethodImpl(MethodImplOptions.NoInlining)] get => mX;
            [MethodImpl(MethodImplOptions.NoInlining)] set => mX = value;
        }

        public float Y {
            [MethodImpl(MethodImplOptions.NoInlining)] get => mY;
            [MethodImpl(MethodImplOptions.NoInlining)] set => mY = value;
        }

        public float Z {
            [MethodImpl(MethodImplOptions.NoInlining)] get => mZ;
            [MethodImpl(MethodImplOptions.NoInlining)] set => mZ = value;
        }
    }
}
