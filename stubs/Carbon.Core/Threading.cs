// Stands in for the absent engine: the thread signature and guard that thread checks of debug builds read.
using System;

namespace Carbon.Core
{
    public enum ThreadSignatures
    {
        MainThread,
        Sim
    }

    public static class Define
    {
        [ThreadStatic]
        private static ThreadSignatures sCurrentThreadSignature;

        public static void SetCurrentThreadSignature(ThreadSignatures signature)
        {
            sCurrentThreadSignature = signature;
        }
    }

    public static class ThreadGuard
    {
        [ThreadStatic]
        private static object sRestrictedTo;

        public static void SetRestrictedThread(object owner)
        {
            sRestrictedTo = owner;
        }

        public static void RemoveRestrictedThread()
        {
            sRestrictedTo = null;
        }
    }
}
