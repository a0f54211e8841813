namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core.Grid;
    using System.Runtime.CompilerServices;
    using Core.Utility;

    /// <summary>
    /// The attributes modifier for terrain cells
    /// </summary>
    [AttributeType]
    public sealed class GridSightModifierAttributes : GridModifierAttributesBase
    {
        /// <summary>Initializes a new instance of the <see cref="GridSightModifierAttributes" /> class.</summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public GridSightModifierAttributes()
            : base()
        { }
    }
}
