/*
 * An immutable objective record: parent key, status, visibility, text id and format arguments,
 * with None as the inactive, hidden, all-null value.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public struct Objective
    {
        public static readonly Objective None;

        public readonly string ParentKey;

        public readonly ObjectiveStatus CurrentStatus;

        public readonly bool IsVisible;

        public readonly string Text;

        /// <summary>
        /// The array is kept by reference, so later changes the caller makes to it show through
        /// here.
        /// </summary>
        public readonly object[] FormatParameters;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Objective(string parentKey, ObjectiveStatus currentStatus, bool isVisible, string locID, object[] formatParameters)
        {
            ParentKey = parentKey;
            CurrentStatus = currentStatus;
            IsVisible = isVisible;
            // Text stores the locID argument exactly as given; no lookup happens here.
            Text = locID;
            FormatParameters = formatParameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Objective()
        {
            None = new Objective(null, ObjectiveStatus.Inactive, isVisible: false, null, null);
        }
    }
}
