/*
 * Part of a partial Global class: static arrays of commanders, a jagged entity array and asset
 * types, nested classes declared here without members, and actionContext, which only groups six
 * public fields.
 */
using static System.Runtime.CompilerServices.MethodImplAttribute;
using System.Runtime.CompilerServices;

partial class Global
{
    public static Entity[] commanders;
    public static Entity[][] entities;
    public static GraphiteAssetType[] assetTypes;

    public class Target
    {
    }

    public class Vector3
    {
    }

    public class Entity
    {
    }

    public class Number
    {
    }

    public class GraphiteAssetType
    {
    }

    public class actionContext {
        public Entity principal;
        public Number efficiencyScalar;
        public Number remainingTickTime;
        public Target accessory;
        public Entity actionCollectionOwner;
        public Entity executingCommander;
    }
}
