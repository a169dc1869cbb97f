/*
 * Holds exactly four LimiterStatus objects, one per channel. They are created up front, so the
 * indexer never returns null for indexes 0 to 3.
 */
using System;
using System.Diagnostics;

namespace GARDENIA.Common
{
    [Serializable]
    public class QuadChannelLimiterStatus
    {
        public const int Quad = 4;
        private readonly LimiterStatus[] limiterStatus = new LimiterStatus[Quad];

        public QuadChannelLimiterStatus()
        {
            for (int i = 0; i < Quad; ++i)
                limiterStatus[i] = new LimiterStatus();
        }

        public LimiterStatus this[int index]
        {
            get
            {
                // The range is checked only by Debug.Assert; the array access itself throws for
                // indexes outside 0 to 3.
                Debug.Assert(index >= 0 && index < Quad);
                return limiterStatus[index];
            }
        }
    }
}
