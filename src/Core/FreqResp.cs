/*
 * Holds a response curve as dB values on a shared grid of key frequencies and combines curves in
 * place. It can clear, copy, add, subtract, sum several curves and scale. Because the values are
 * in dB, Add stacks cascaded stages and Subtract takes one back out. Every operation walks amps by
 * index and assumes the other curves have the same keyFreqListLength points.
 */
using System;

namespace GARDENIA.Core
{
    /// <summary>
    /// A magnitude response in dB at the key frequencies (1/24 octave steps from 20 Hz to 20 kHz).
    /// Cascaded stages add up in dB.
    /// </summary>
    public class FreqResp
    {
        public static readonly double[] keyFreqList = CreateKeyFreqList();
        public static readonly int keyFreqListLength = keyFreqList.Length;

        public readonly double[] amps = new double[keyFreqListLength];

        private static double[] CreateKeyFreqList()
        {
            // 24 * log2(1000) is about 239.2, which rounds to 239; adding one gives 240 points,
            // the last being 20 * 2^(239/24), about 19.9 kHz.
            int count = (int)Math.Round(24 * Math.Log(1000.0, 2)) + 1;
            double[] list = new double[count];
            for (int i = 0; i < count; i++)
            {
                list[i] = 20.0 * Math.Pow(2.0, i / 24.0);
            }
            return list;
        }

        public void Reset()
        {
            Array.Clear(amps, 0, amps.Length);
        }

        public void CopyFrom(FreqResp other)
        {
            Array.Copy(other.amps, amps, amps.Length);
        }

        public void Add(FreqResp other)
        {
            for (int i = 0; i < amps.Length; i++)
            {
                amps[i] += other.amps[i];
            }
        }

        public void Subtract(FreqResp other)
        {
            for (int i = 0; i < amps.Length; i++)
            {
                amps[i] -= other.amps[i];
            }
        }

        /// <summary>
        /// This response becomes the sum of the given ones.
        /// </summary>
        public void Sum(params FreqResp[] list)
        {
            for (int i = 0; i < amps.Length; i++)
            {
                // Calling Sum with no arguments sets every point to 0 dB. This response may appear
                // in the list, because each point is read before it is overwritten.
                double sum = 0;
                foreach (FreqResp resp in list)
                {
                    sum += resp.amps[i];
                }
                amps[i] = sum;
            }
        }

        public void Scale(double factor)
        {
            for (int i = 0; i < amps.Length; i++)
            {
                // A factor of 2 turns 3 dB into 6 dB, the same as cascading the stage twice.
                amps[i] *= factor;
            }
        }
    }
}
