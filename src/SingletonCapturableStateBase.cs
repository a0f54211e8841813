/*
 * Gives each derived capturable state type one shared Instance, created through the public
 * parameterless constructor that the new() constraint requires.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    public abstract class SingletonCapturableStateBase<TCapturableState>
        : CapturableStateBase
            where TCapturableState : SingletonCapturableStateBase<TCapturableState>, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SingletonCapturableStateBase() { }

        /// <summary>
        /// An explicit static constructor, even an empty one, removes beforefieldinit, so Instance
        /// is created only when the type is first used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static SingletonCapturableStateBase() { }

        public static readonly TCapturableState Instance = new TCapturableState();
    }
}
