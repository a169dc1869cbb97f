/*
 * Holds a fixed-length array of complex spectrum values, allocated once by the constructor.
 */
namespace GARDENIA.RTA.Core
{
    public class FreqDomainSignal
    {
        public GARDENIA.RTA.FFTW.Complex[] signals;

        public FreqDomainSignal(int length)
        {
            signals = new GARDENIA.RTA.FFTW.Complex[length];
        }
    }
}
