// Stands in for the absent engine: the editor's lookup of the element of a blueprint that a buff targets (editor autocomplete only).
using System;

namespace Carbon.Attributes
{
    public static class EntityTypeBlueprintingComponent
    {
        public static object ResolveTargetElement(Type targetType, ObjectBase target)
        {
            return targetType.IsInstanceOfType(target) ? target : null;
        }
    }
}
