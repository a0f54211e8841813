namespace Carbon.Simulation.Data.Collision
{
    /// <summary>
    /// The kinds of shape an entity's shape attributes describe; a circle unless the data names
    /// another.
    /// </summary>
    public enum ShapeType
    {
        Circle = 0,
        Box = 1,
        Arc = 2,
    }
}
