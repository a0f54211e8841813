namespace Carbon.Simulation
{
    /// <summary>
    /// Marks an entity as having a shape of the given kind, so that its shape initializer gives
    /// it that shape once only.
    /// </summary>
    public sealed class SpecificShapeComponent<TShape> where TShape : Shape
    {
    }
}
