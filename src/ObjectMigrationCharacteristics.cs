using System.Reflection;

namespace Carbon.Simulation
{
    /// <summary>
    /// Functionality that controls how objects are copied.
    /// </summary>
    public struct ObjectMigrationCharacteristics
    {
        /// <summary>
        /// Whether to maintain references to class values or not. If this is enabled
        /// then the new value's references will be updated to the copied values.
        /// </summary>
        public bool MaintainClassReferences;

        /// <summary>
        /// Whether to copy properties of an object or not.
        /// </summary>
        public bool CopyProperties;

        /// <summary>
        /// The binding flags to be used during reflection copying. This should be updated
        /// to include/exclude properties.
        /// </summary>
        public BindingFlags PropertyBindingFlags;

        /// <summary>
        /// A dictionary that acts as a finite map of target reference values. The key
        /// specifies the existing value that the new reference should be mapped to.
        /// The value parameter actually describes the target reference/destination that 
        /// should be replaced instead. This can be useful for situations where you don't
        /// want an object migrated to the same reference as it previously had.
        /// 
        /// Example Scenario: You clone a part of a blueprint/definition during run-time
        /// and then the replaced references are updated during the copy process to point
        /// toward the clone instead of the original object. This would help maintain the
        /// original blueprint.
        /// </summary>
        public AttributeBufferCollection ReplacedReferencesMap;
    }
}
