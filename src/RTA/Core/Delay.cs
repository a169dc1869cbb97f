/*
 * Holds a delay as a whole number of samples at a stored sample rate and converts it to and from
 * milliseconds, metres of sound travel and display text. Every path that stores an offset clamps
 * it to 0..maxOffset, and delayTime, distance and the labels are recomputed from the stored offset
 * and rate on each read. Init or the delayTime setter turn a time into samples, and UpdateSr
 * rescales the stored samples when the rate changes. CalcDelayIndex parses user text into a sample
 * index without changing the object.
 */
using System;
using GARDENIA.Core;

namespace GARDENIA.RTA.Core
{
    public class Delay
    {
        /// <summary>
        /// Upper bound in samples for every stored offset and parsed index; e.g. 16384 samples at
        /// 48000 is about 341.3 ms.
        /// </summary>
        public const short maxOffset = 16384;
        const float temperature = 20;
        const float Kilo = 1000;
        const string TimeUnit = "ms";
        const string DistanceUnit = "m";

        /// <summary>
        /// Delay in samples; every writer keeps it within 0..maxOffset.
        /// </summary>
        private short _delayOffset;
        /// <summary>
        /// Sample rate used by all time and distance conversions; starts at the 48k constant.
        /// </summary>
        private int _sr = AudioRTAParam.SampleRate48k;
        public Delay()
        {
        }

        /// <summary>
        /// Any rate is accepted here; only UpdateSr and Init limit the rate to the two supported
        /// constants.
        /// </summary>
        public Delay(int sr)
        {
            _sr = sr;
        }

        public void UpdateSr(int sr)
        {
            switch (sr)
            {
                case AudioRTAParam.SampleRate48k:
                case AudioRTAParam.SampleRate96k:
                    {
                        if (sr != _sr)
                        {
                            // Rescales to keep the same time, e.g. 480 samples at 48000 become 960
                            // at 96000. The result is clamped to maxOffset again.
                            _delayOffset = (short)Math.Min(_delayOffset * sr / _sr, maxOffset);
                            _sr = sr;
                        }
                    }
                    return;
            }
            // Any other rate ends here with the offset and rate left unchanged.
            throw new ArgumentException("UpdateSr...参数异常");
        }

        public void Init(int sr, float delayTime)
        {
            switch (sr)
            {
                case AudioRTAParam.SampleRate48k:
                case AudioRTAParam.SampleRate96k:
                    {
                        if (delayTime < 0)
                        {
                            delayTime = 0;
                        }
                        _sr = sr;
                        // Samples = ms * sr / 1000, e.g. 2.5 ms at 48000 gives 120, clamped to
                        // maxOffset. An unsupported rate returns silently with nothing changed.
                        _delayOffset = (short)Math.Min(Math.Round(Math.Round(delayTime * sr / Kilo, 1, MidpointRounding.AwayFromZero)), maxOffset);
                    }
                    return;
            }
        }

        /// <summary>
        /// 单位为采样点，已限制范围
        /// </summary>
        public short delayOffset
        {
            get
            {
                return _delayOffset;
            }
            set
            {
                // Negative values become 0 and values above maxOffset become maxOffset.
                _delayOffset = Math.Min(Math.Max(value, (short)0), maxOffset);
            }
        }

        /// <summary>
        /// 采样频率
        /// </summary>
        public int sr
        {
            get
            {
                return _sr;
            }
        }

        /// <summary>
        /// 延时时间(单位ms)
        /// </summary>
        public float delayTime
        {
            get
            {
                // Milliseconds = offset * 1000 / sr, e.g. 120 samples at 48000 read back as 2.5
                // ms.
                return 1.0f / _sr * Kilo * _delayOffset;
            }
            set
            {
                // Rounds to one decimal first, then to a whole sample, and clamps before the short
                // cast.
                double d = Math.Round(Math.Round(value * sr / Kilo, 1, MidpointRounding.AwayFromZero));

                _delayOffset = (short)Math.Min(Math.Max(d, 0), maxOffset);
            }
        }

        /// <summary>
        /// 20摄氏度时的声速343.65m/s（单位mm/ms）
        /// </summary>
        public static float speedOfSound
        {
            get
            {
                // The number is the same in m/s and mm/ms, so ms * this / 1000 gives metres.
                return 343.65f;
            }
        }

        /// <summary>
        /// 延时当前换算的距离差(单位m)
        /// </summary>
        public float distance
        {
            get
            {
                // e.g. 2.5 ms gives 343.65 * 2.5 / 1000, about 0.859 m.
                return speedOfSound * delayTime / Kilo;
            }
        }

        public override string ToString()
        {
            // Produces text such as 2.50ms   (0.86m), the same layout GetLabel builds from the
            // unit constants.
            return String.Format("{0:0.00}ms   ({1:0.00}m)", delayTime, distance);
        }

        /// <summary>
        /// 根据采样频率和采样点计算延时实际对应的 时间和距离
        /// </summary>
        /// <param name="index">采样点索引，有界限[0, 16384]</param>
        /// <param name="sr">采样频率</param>
        public static string GetLabel(short index, int sr)
        {
            // The index is clamped first, so the label always describes an offset that could be
            // stored.
            index = Math.Min(Math.Max(index, (short)0), maxOffset);

            // Same conversions as delayTime and distance, but for the given index instead of the
            // stored offset.
            float t = Kilo / sr * index;
            float m = speedOfSound * t / Kilo;

            return String.Format("{0:0.00}{1}   ({2:0.00}{3})", t, TimeUnit, m, DistanceUnit);
        }

        /// <summary>
        /// 根据当前延时算 时间和距离
        /// </summary>
        public string GetDelayLabel(short index)
        {
            // Only this instance's rate is used; the stored offset plays no part.
            return GetLabel(index, sr);
        }

        /// <summary>
        /// 计算希望到达延时的索引
        /// </summary>
        /// <param name="text">"0.25ms" or "0 m" and so on</param>
        public short CalcDelayIndex(string text)
        {
            // Returns -1 for empty text, unparsable numbers or negative values, and otherwise an
            // index clamped to 0..maxOffset.
            text = text.Trim();
            if (text.Length == 0)
            {
                return -1;
            }
            // Only the first token and an optional unit token after it are read; further tokens
            // are ignored.
            string[] items = text.Split(' ');

            if (items.Length == 0)
            {
                return -1;
            }
            text = items[0];
            // "0 m" and "0.25 ms" keep their unit.
            if (items.Length > 1 && (items[1] == TimeUnit || items[1] == DistanceUnit))
            {
                text += items[1];
            }
            if (text.EndsWith(TimeUnit))
            {//时间
                string strNum = text.RemoveStringSuffix(TimeUnit);
                float num = 0;
                // float.TryParse reads the number with the current culture's format.
                if (float.TryParse(strNum, out num) && num >= 0)
                {
                    // e.g. 0.25ms at 48000 gives 0.25 * 48000 / 1000 = 12 samples.
                    int result = (int)Math.Round(num * _sr / Kilo, MidpointRounding.AwayFromZero);
                    return (short)Math.Min(Math.Max(result, 0), maxOffset);
                }
            }
            else if (text.EndsWith(DistanceUnit))
            {//距离
                string strNum = text.RemoveStringSuffix(DistanceUnit);
                float num = 0;
                if (float.TryParse(strNum, out num) && num >= 0)
                {
                    // Metres divided by speedOfSound give seconds, times sr gives samples; e.g. 1
                    // m at 48000 is 139.68, rounded to 140.
                    int result = (int)Math.Round(num / Delay.speedOfSound * _sr, MidpointRounding.AwayFromZero);
                    return (short)Math.Min(Math.Max(result, 0), maxOffset);
                }
            }
            else
            {
                // A bare number with no unit is read as milliseconds.
                float num = 0;
                if (float.TryParse(text, out num) && num >= 0)
                {
                    int result = (int)Math.Round(num * _sr / Kilo, MidpointRounding.AwayFromZero);
                    return (short)Math.Min(Math.Max(result, 0), maxOffset);
                }
            }
            return -1;
        }
    }
}
