/*
 * Shared fields for forward transforms: the FFTW input, output and plan, plus the array Execute
 * returns.
 */
using GARDENIA.RTA.FFTW;

namespace GARDENIA.RTA.Core
{
    public abstract class FFTBase
    {
        protected fftw_array fft_input;
        protected fftw_complexarray fft_output;
        protected fftw_plan fft_plan;
        protected Complex[] result;
        public abstract Complex[] Execute(double[] input);
    }
}
