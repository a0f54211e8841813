namespace Carbon.Simulation
{
    /// <summary> Describes high level buff operations that are used during initialized and for multiple BuffModifyFactors within a buff. </summary>
    public enum BuffOperation
    {
        /// <summary>
        /// Chooses how a buff modifier's value is combined with the attribute value already held.
        /// </summary>
        Set,                // Sets an Attributes value without considering previous value (typically on construction or other entity re-initialization)
        Combine,            // Combines a PropertyChange Attributes value with the value calculated for a buff modifier
        /// <summary>
        /// Starts from a zero value, so on its own this gives zero until the following calculation
        /// steps fill it in.
        /// </summary>
        Multiply,           // Multiplies a PropertyChange Attributes 0-value by the value calculated for the buff modifier (convenience hook for following AttributeBuffCalculation ops)
        Override,           // Clobbers a PropertyChange Attributes value no matter value it previously had
    }
}
