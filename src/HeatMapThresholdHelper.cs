/*
 * Detects when a sampled heat value passes configured threshold levels. ThresholdCrossed compares
 * one previous and one current value against a single level. TryFindCrossedThreshold scans a
 * threshold list in order and reports the first level crossed. ThresholdsAreSorted checks that the
 * list rises strictly. HeatMapThresholdState is an immutable snapshot of a timer with the current,
 * previous and target values.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct HeatMapThresholdState
    {
        public readonly Real Timer;
        public readonly Real Value;
        public readonly Real PreviousValue;
        public readonly Real TargetValue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HeatMapThresholdState(Real timeSinceLastUpdate, Real value, Real previousValue, Real targetValue)
        {
            Timer = timeSinceLastUpdate;
            Value = value;
            PreviousValue = previousValue;
            TargetValue = targetValue;
        }
    }

    public class HeatMapThresholdHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ThresholdCrossed(Real threshold, Real prevValue, Real curValue)
        {
            // Touching a level counts as crossing it. For example, prev 3 and cur 5 cross both 3
            // and 5, and a value equal to the threshold in both samples also returns true.
            var crossed = (prevValue.LessThanOrEqual(threshold) && curValue.GreaterThanOrEqual(threshold))
                   || (prevValue.GreaterThanOrEqual(threshold) && curValue.LessThanOrEqual(threshold));
            return crossed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryFindCrossedThreshold(Collection<HeatMapThreshold> thresholds, Real prev, Real next, out HeatMapThreshold found)
        {
            // The first match in list order wins. With prev 1 and next 9 over levels 2, 5 and 8,
            // only level 2 is reported.
            for (var i = 0; i < thresholds.Count; ++i)
            {
                var threshold = thresholds[i];
                var valueAsReal = (Real) threshold.Value;

                if (ThresholdCrossed(valueAsReal, prev, next))
                {
                    found = threshold;
                    return true;
                }
            }

            found = null;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ThresholdsAreSorted(Collection<HeatMapThreshold> thresholds)
        {
            if (thresholds.Count <= 1) return true;

            var lastThreshold = (Real) thresholds[0].Value;

            for (var i = 1; i < thresholds.Count; ++i)
            {
                var threshold = (Real) thresholds[i].Value;

                // Equal neighbours fail as well, so the values 2, 2 count as unsorted.
                if (lastThreshold.GreaterThanOrEqual(threshold))
                {
                    return false;
                }

                lastThreshold = threshold;
            }

            return true;
        }
    }
}
