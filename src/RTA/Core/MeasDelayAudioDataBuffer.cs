/*
 * Collects a fixed amount of stereo audio for delay measurement and then cuts it into overlapping
 * FFT-sized mono frames. StartRecvAudioData arms capture, RecvData accumulates incoming blocks
 * until audioLength samples are held, then disarms itself and reports the buffer as full, and
 * StopRecvAudioData cancels and resets the count. After that, GetMonoData returns a copy of one
 * frame for indexes 0..repeatTimes-1, with frame starts spaced by the FFT size minus the overlap.
 * progress reports the filled fraction.
 */
using System;
using GARDENIA.RTA.Utils;

namespace GARDENIA.RTA.Core
{
    public class MeasDelayAudioDataBuffer
    {
        /// <summary>
        /// 标记是否接收数据
        /// </summary>
        private bool _isRecvData = false;

        /// <summary>
        /// 最后给到延时计算用的数据长度
        /// </summary>
        private int _audioLengthToCalcDelay;

        /// <summary>
        /// 还收到了多少数据
        /// </summary>
        private int _recvDataLength;

        /// <summary>
        /// 重叠百分比
        /// </summary>
        public enum MeasDelayOverlap
        {
            /// <summary>
            /// The value times a quarter of the FFT size is the overlap between neighbouring
            /// frames, e.g. Overlap_25Percent (1) shares F/4 samples.
            /// </summary>
            Overlap_0Percent = 0,
            Overlap_25Percent = 1,
            Overlap_50Percent = 2,
            Overlap_75Percent = 3
        }

        /// <summary>
        /// 重叠数
        /// </summary>
        private int _repeatTimes = 4;

        /// <summary>
        /// 计算延时取音频时重叠的百分比
        /// </summary>
        private MeasDelayOverlap _overlap = MeasDelayOverlap.Overlap_25Percent;

        /// <summary>
        ///  计算延时取音频时FFT大小
        /// </summary>
        private int _fftSize = AudioRTAParam.FFTSize32K;

        /// <summary>
        /// Stereo storage of audioLength samples per channel, filled by RecvData.
        /// </summary>
        public StereoBuffer _audioDataBuffer;
        public MeasDelayAudioDataBuffer()
        {
            // Length = n frames of F samples minus (n - 1) overlaps; with n = 4 and 25% overlap
            // this is 4F - 3F/4 = 13F/4 for an FFT size F divisible by 4.
            _audioLengthToCalcDelay = _fftSize * _repeatTimes - (_repeatTimes - 1) * (int)_overlap * _fftSize / 4;
            this._audioDataBuffer = new StereoBuffer(this._audioLengthToCalcDelay);
        }

        public int audioLength
        {
            get
            {
                return this._audioLengthToCalcDelay;
            }
        }

        public int recvDataLength
        {
            get
            {
                return this._recvDataLength;
            }
        }

        public float progress
        {
            get
            {
                // Rises from 0 to 1, reaching 1 when the buffer is full.
                return ((float)this._recvDataLength) / this._audioLengthToCalcDelay;
            }
        }

        public int fftSize
        {
            get
            {
                return this._fftSize;
            }
        }

        public int repeatTimes
        {
            get
            {
                return this._repeatTimes;
            }
        }

        public void StartRecvAudioData()
        {
            // A call while already receiving leaves the count alone, so a capture in progress is
            // not restarted.
            if (!this._isRecvData)
            {
                this._recvDataLength = 0;
                this._isRecvData = true;
            }
        }

        public void StopRecvAudioData()
        {
            this._isRecvData = false;
            // The count goes back to zero but the stored samples are not cleared.
            this._recvDataLength = 0;
        }

        /// <summary>
        /// recv data. return whether data buffer was full
        /// </summary>
        public bool RecvData(double[] leftCh, double[] rightCh, int length)
        {
            // Returns true while not armed, with the buffer left untouched.
            if (!this._isRecvData)
            {
                return true;
            }

            // Blocks shorter than the whole buffer accumulate; the count reaches audioLength only
            // on the block that fills it, which also disarms capture.
            if (length < this._audioLengthToCalcDelay)
            {
                // e.g. with 100 samples still missing, a 60-sample block is taken whole and false
                // is returned.
                if ((this._recvDataLength + length) < this._audioLengthToCalcDelay)
                {
                    Utility.CopyData2ArrayEnd(leftCh, this._audioDataBuffer.left);
                    Utility.CopyData2ArrayEnd(rightCh, this._audioDataBuffer.right);
                    this._recvDataLength += length;
                    return false;
                }

                int needDataLen = this._audioLengthToCalcDelay - this._recvDataLength;
                // Only the first needDataLen samples of the final block are kept, e.g. 40 of a
                // 60-sample block when 40 are missing; the rest is dropped.
                if (needDataLen < length)
                {
                    double[] tempLeftData = new double[needDataLen];
                    double[] tempRightData = new double[needDataLen];
                    Array.Copy(leftCh, tempLeftData, needDataLen);
                    Array.Copy(rightCh, tempRightData, needDataLen);

                    Utility.CopyData2ArrayEnd(tempLeftData, this._audioDataBuffer.left);
                    Utility.CopyData2ArrayEnd(tempRightData, this._audioDataBuffer.right);
                }
                else
                {
                    // Here the block exactly fills the remaining space.
                    Utility.CopyData2ArrayEnd(leftCh, this._audioDataBuffer.left);
                    Utility.CopyData2ArrayEnd(rightCh, this._audioDataBuffer.right);
                }

                this._recvDataLength = this._audioLengthToCalcDelay;
                this._isRecvData = false;
                return true;
            }
            else
            {
                // A single block at least audioLength long replaces the buffer with its first
                // audioLength samples.
                Array.Copy(leftCh, this._audioDataBuffer.left, this._audioLengthToCalcDelay);
                Array.Copy(rightCh, this._audioDataBuffer.right, this._audioLengthToCalcDelay);
                this._recvDataLength = this._audioLengthToCalcDelay;
                this._isRecvData = false;
                return true;
            }
        }

        public double[] GetMonoData(int index, AudioChannel channel)
        {
            // Indexes at or past repeatTimes give null.
            if (index >= _repeatTimes)
            {
                return null;
            }

            // Start = (F - overlap * F/4) * index; at 25% overlap frames start at 0, 3F/4, 3F/2
            // and 9F/4, and the last ends at 13F/4, the full buffer length.
            int startPoint = (_fftSize - _fftSize / 4 * (int)(this._overlap)) * index;
            // A new array on each call, so changing it does not touch the stored audio.
            double[] monoBuffer = new double[_fftSize];
            double[] data = channel == AudioChannel.Left ? this._audioDataBuffer.left : this._audioDataBuffer.right;

            Array.Copy(data, startPoint, monoBuffer, 0, _fftSize);
            return monoBuffer;
        }
    
        public bool isRecvData
        {
            get {
                return this._isRecvData;
            }
        }
    }
}
