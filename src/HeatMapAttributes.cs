using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Tweens;
using Carbon.Core.Utils;

namespace Carbon.Simulation
{
    /// <summary>
    ///     All fields on this class need to be public, but it's <see cref="HeatMapAttributesBase.HeatMapEventType"/> field cannot
    ///     be read from these attributes. This base class provides a mechanism to cast back down
    ///     to <see cref="HeatMapAttributes"/> and still interface with this component.
    /// </summary>
    [AttributeType]
    public class HeatMapAttributes : HeatMapAttributesBase, IPostProcessed
    {
        HeatMapType heatMapType;

        [PropertyMetadata(isEditable:true, label:"Heat Map Type", group:"HeatMap", tooltip:"Which heatmap to initialize")]
        public HeatMapType HeatMapType {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return heatMapType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { heatMapType = value; }
        }

        /// <summary>
        ///     Handle the actual implementation of the updates
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // Runs after the attributes load, turning the editable enum into the Type key that
            // heat map lookups compare against.
            HeatMapEventType = GetHeatMapEventType(heatMapType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Type GetHeatMapEventType(HeatMapType mapType)
        {
            switch (mapType)
            {
                case HeatMapType.Damage:
                    return typeof(VitalTransactionCreatedEvent<Sim>);
                case HeatMapType.Death:
                    return typeof(EntitiesKilledEvent);
            }

            // Any enum value without a case fails loading here instead of leaving HeatMapEventType null.
            throw new ArgumentOutOfRangeException(nameof(mapType), mapType, null);
        }

        /// <summary>
        ///     The heat an energy map starts its maximum at.
        /// </summary>
        public Real EnergyDefaultMaxHeat { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeatMapAttributes()
        {
             // Default value, this should never display in the game
            EnergyDefaultMaxHeat = Inverse.Sixteen;
        }

        /// <remarks>
        ///     Custom heatmap, the reason you can't pass a delegate from the attributes
        ///     is that this would create some crazy inheritance dependencies.
        /// </remarks>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Delegated to heatmap")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real CalculateStressLevel(InfluenceMap<Real> map, GridCellID cell, Real originalValue)
        {
            // Returns the value unchanged, so it works as an identity CellValueModifier for
            // InfluenceMap<Real>.
            return originalValue;
        }
    }
}
