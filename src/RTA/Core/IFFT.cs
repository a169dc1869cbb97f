/*
 * Wraps a fixed-size backward complex FFTW plan built once; Execute loads the spectrum, runs the
 * plan and fills one reused double array through GetData_Real, which each call overwrites.
 */
using GARDENIA.RTA.FFTW;

namespace GARDENIA.RTA.Core
{
    public class IFFT: IFFTBase
    {
        public IFFT(int ifftSize)
        {
            ifft_input = new fftw_complexarray(ifftSize);
            ifft_output = new fftw_complexarray(ifftSize);
            ifft_plan = fftw_plan.dft_1d(ifftSize, ifft_input, ifft_output, fftw_direction.Backward, fftw_flags.Estimate);
            result = new double[ifftSize];
        }

        public override double[] Execute(Complex[] input)
        {
            ifft_input.SetData(input);
            ifft_plan.Execute();
            ifft_output.GetData_Real(result);
            return result;
        }
    }
}
