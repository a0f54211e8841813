/*
 * Base for consistency record builders. Initialize stores the record count, asserted positive in
 * debug builds, then calls the OnInitialize hook. Shutdown calls OnShutdown, and BuildRecord
 * returns a new default record unless overridden.
 */
using System.Diagnostics;

namespace Carbon.Simulation
{
    public class ConsistencyRecordBuilder<TRecord> where TRecord : ConcreteConsistencyRecord, new()
    {
        private int mNumRecords;

        protected int NumRecords
        {
            get { return mNumRecords; }
            set { mNumRecords = value; }
        }


        public void Initialize(int numRecords)
        {
            Debug.Assert(numRecords > 0);

            mNumRecords = numRecords;
            OnInitialize();
        }


        public void Shutdown()
        {
            OnShutdown();
        }


        public virtual TRecord BuildRecord()
        {
            return new TRecord();
        }


        protected virtual void OnInitialize()
        {
        }


        protected virtual void OnShutdown()
        {
        }
    }
}
