// Stands in for the absent engine: which kind of thread the current thread is, as the host declares it.
using System;

namespace Carbon.Core.Threading
{
    public class ThreadAffinity
    {
        public enum AffinityTypes
        {
            None,
            SimThread
        }

        [ThreadStatic]
        private static AffinityTypes sCurrent;

        public static void AssociateWithCurrentThread(AffinityTypes affinity)
        {
            sCurrent = affinity;
        }
    }
}
