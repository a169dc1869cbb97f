/*
 * Shared fields for inverse transforms: the FFTW complex input and output, the plan, and the
 * returned double array.
 */
using GARDENIA.RTA.FFTW;

namespace GARDENIA.RTA.Core
{
    public abstract class IFFTBase
    {
        protected fftw_complexarray ifft_input;
        protected fftw_complexarray ifft_output;
        protected fftw_plan ifft_plan;
        protected double[] result;

        public abstract double[] Execute(Complex[] input);
    }
}
