/*
 * Plain container for per-level wind settings. It holds an enabled flag, a transform, and float
 * values for main strength, gusts and turbulence. It has no editor metadata, no range attributes
 * and no validation.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Levels;
using Carbon.Simulation.Data.Journal;

namespace Carbon.Simulation.Data
{
    public class LevelWindAttributes
    {
        public bool Enabled
        {
            get;
            set;
        }

        public Transform3 WindTransform
        {
            get;
            set;
        }

        public float Main
        {
            get;
            set;
        }

        public float GustFrequency
        {
            get;
            set;
        }

        public float GustMagnitude
        {
            get;
            set;
        }

        public float Turbulence
        {
            get;
            set;
        }
    }
}
