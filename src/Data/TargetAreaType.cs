namespace Carbon.Simulation.Data
{
    /// <summary>
    /// The shape of the area an ability affects around its target; the plain shapes stop at
    /// obstacles, the others ignore them.
    /// </summary>
    public enum TargetAreaType
    {
        None = 0,
        Circular,
        CircularIgnoreObstacles,
        Rectangular,
        RectangularIgnoreObstacles,
    }
}
