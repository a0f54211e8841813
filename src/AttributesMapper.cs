/*
 * Keeps one DidChangeAttributesCollection per attributes type, keyed by the Type object, and hands
 * that collection out on request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The changed attributes of a check, a collection per kind of attributes.
    /// </summary>
    public sealed class AttributesMapper
    {
        private readonly Dictionary<Type, object> mChanged = new Dictionary<Type, object>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DidChangeAttributesCollection<TAttributes> GetDidChangedAttributesCollection<TAttributes>()
        {
            // The collection is created on the first request and stored, so later calls for the
            // same TAttributes return the same instance. The cast always succeeds because this
            // method is the only writer and stores a matching collection under each key.
            if (!mChanged.TryGetValue(typeof(TAttributes), out object collection))
            {
                mChanged[typeof(TAttributes)] = collection = new DidChangeAttributesCollection<TAttributes>();
            }
            return (DidChangeAttributesCollection<TAttributes>)collection;
        }
    }
}
