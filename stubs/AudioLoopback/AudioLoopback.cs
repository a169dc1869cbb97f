// Stand-in for the RTA's sound card (this machine has none). It plays each output block back into
// the input at the pace of a real card: the left (reference) channel straight, the right
// (measurement) channel delayed by a set number of samples (the loopbackDelay setting).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GARDENIA.RTA.Utils;

namespace GARDENIA.RTA.Core
{
    public class AudioLoopback
    {
        public const string DeviceName = "AudioLoopback";
        private readonly Queue<double> delayLine = new Queue<double>();
        private readonly int sampleRate;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long playedSamples;

        public AudioLoopback(int sampleRate_, int delaySamples)
        {
            sampleRate = sampleRate_;
            for (int i = 0; i < delaySamples; i++)
            {
                delayLine.Enqueue(0);
            }
        }

        /// <summary>
        /// Plays a block and returns what the input captured meanwhile; returns when a card would
        /// have played it.
        /// </summary>
        public StereoBuffer PlayAndCapture(double[] output)
        {
            StereoBuffer input = new StereoBuffer(output.Length);
            for (int i = 0; i < output.Length; i++)
            {
                input.left[i] = output[i];
                delayLine.Enqueue(output[i]);
                input.right[i] = delayLine.Dequeue();
            }
            playedSamples += output.Length;
            long due = playedSamples * 1000 / sampleRate - clock.ElapsedMilliseconds;
            if (due > 0)
            {
                Thread.Sleep((int)due);
            }
            return input;
        }
    }
}
