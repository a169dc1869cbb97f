/*
 * Smooths a stream of values with a fixed weighted moving average over the last two, three or four
 * inputs, giving the newest input the largest weight. Instances are created only through the
 * factory methods. Each keeps its own history, so one smoother should serve one stream.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace GARDENIA.Common
{
    public class LinearValueSmoother
    {
        private readonly double[] weights;
        private readonly List<double> levelBuffer;

        /// <summary>
        /// Each weight set sums to 1, so a steady input is returned unchanged once the history is
        /// full. The last weight applies to the newest value.
        /// </summary>
        private static readonly double[] Weights2ndOrder = { 0.25, 0.75 };
        private static readonly double[] Weights3thOrder = { 1.0 / 12.0, 0.25, 2.0 / 3.0 };
        private static readonly double[] Weights4thOrder = { 1.0 / 24.0, 1.0 / 12.0, 1.0 / 4.0, 5.0 / 8.0 };

        /// <summary>
        /// 创建二阶线性平滑器(当前值与上一次的值平滑)
        /// </summary>
        /// <returns></returns>
        public static LinearValueSmoother Create2ndOrderSmoother()
        {
            return new LinearValueSmoother(Weights2ndOrder);
        }
        /// <summary>
        /// 创建三阶线性平滑器(当前值与上二次的值平滑)
        /// </summary>
        /// <returns></returns>
        public static LinearValueSmoother Create3thOrderSmoother()
        {
            return new LinearValueSmoother(Weights3thOrder);
        }
        /// <summary>
        /// 创建四阶线性平滑器(当前值与上三次的值平滑)
        /// </summary>
        /// <returns></returns>
        public static LinearValueSmoother Create4thOrderSmoother()
        {
            return new LinearValueSmoother(Weights4thOrder);
        }

        private LinearValueSmoother(double[] weights_)
        {
            Debug.Assert(null != weights_ && weights_.Length > 1);

            weights = weights_;
            // The history starts as zeros, so the first outputs are pulled toward 0.
            levelBuffer = new List<double>();

            for (int i = 0; i < weights.Length; i++)
            {
                levelBuffer.Add(0);
            }
        }

        /// <summary>
        /// Drops the oldest value, appends the new one and returns the weighted sum. With the
        /// 2nd-order weights and a fresh buffer, inputs of 8 and then 8 return 6 and then 8.
        /// </summary>
        public double GetSmoothValue(double level)
        {
            levelBuffer.RemoveAt(0);
            levelBuffer.Add(level);

            level = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                level += levelBuffer[i] * weights[i];
            }

            return level;
        }

        /// <summary>
        /// Zeros the history rather than emptying it, so the buffer length stays equal to the
        /// weight count and the ramp up from 0 repeats.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < levelBuffer.Count; i++)
            {
                levelBuffer[i] = 0;
            }
        }
    }
}
