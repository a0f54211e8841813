/*
 * A buffer for LocalPlayerStatSample values whose capacity of 16 is fixed through the base
 * constructor.
 */
namespace Carbon.Simulation
{
    public sealed class LocalPlayerStatBuffer : StatBuffer<LocalPlayerStatSample>
    {
        #region Const/Readonly Members

        private const int kBufferSize = 16;

        #endregion

        #region Public Methods

        public LocalPlayerStatBuffer() : base(kBufferSize) { }

        #endregion

    }
}
