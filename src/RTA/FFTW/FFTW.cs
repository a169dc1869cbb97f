/*
 * Wraps the native FFTW library for managed code. Complex matches fftw_complex and adds the
 * arithmetic the analyser needs; fftw_array and fftw_complexarray own buffers from fftw_malloc and
 * copy data in and out with Marshal.Copy. fftw_plan binds a transform to one input and one output
 * buffer for its whole life. A caller fills the input, calls Execute, then reads the output.
 * Native memory and plans are released only by finalizers, once the garbage collector finds them
 * unreachable.
 */
using System;
using System.Runtime.InteropServices;

namespace GARDENIA.RTA.FFTW
{
    /// <summary>
    /// A complex number laid out as FFTW's fftw_complex (real, imaginary).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Complex
    {
        public double Real;
        public double Imaginary;

        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Magnitude
        {
            get { return Math.Sqrt(Real * Real + Imaginary * Imaginary); }
        }

        public Complex Conjugate
        {
            get { return new Complex(Real, -Imaginary); }
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.Real + b.Real, a.Imaginary + b.Imaginary);
        }

        public static Complex operator *(double a, Complex b)
        {
            return new Complex(a * b.Real, a * b.Imaginary);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.Real * b.Real - a.Imaginary * b.Imaginary, a.Real * b.Imaginary + a.Imaginary * b.Real);
        }

        public static Complex operator /(Complex a, double b)
        {
            return new Complex(a.Real / b, a.Imaginary / b);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.Real * b.Real + b.Imaginary * b.Imaginary;
            // A zero divisor gives 0+0i instead of infinity or NaN.
            return d == 0 ? new Complex() : new Complex((a.Real * b.Real + a.Imaginary * b.Imaginary) / d, (a.Imaginary * b.Real - a.Real * b.Imaginary) / d);
        }
    }

    [Flags]
    public enum fftw_flags : uint
    {
        /// <summary>
        /// Values as in FFTW's header: FFTW_MEASURE is 0 and FFTW_ESTIMATE is 1U &lt;&lt; 6.
        /// </summary>
        Measure = 0,
        Estimate = 1U << 6,
    }

    public enum fftw_direction
    {
        /// <summary>
        /// FFTW_FORWARD and FFTW_BACKWARD, the sign of the exponent in the transform.
        /// </summary>
        Forward = -1,
        Backward = 1,
    }

    /// <summary>
    /// The native FFTW library (the exe's config maps the Windows name for Mono).
    /// </summary>
    internal static class fftw_native
    {
        private const string Library = "libfftw3-3.dll";

        [DllImport(Library, EntryPoint = "fftw_malloc")]
        public static extern IntPtr malloc(IntPtr size);

        [DllImport(Library, EntryPoint = "fftw_free")]
        public static extern void free(IntPtr memory);

        [DllImport(Library, EntryPoint = "fftw_plan_dft_r2c_1d")]
        public static extern IntPtr dft_r2c_1d(int n, IntPtr input, IntPtr output, fftw_flags flags);

        [DllImport(Library, EntryPoint = "fftw_plan_dft_1d")]
        public static extern IntPtr dft_1d(int n, IntPtr input, IntPtr output, fftw_direction direction, fftw_flags flags);

        [DllImport(Library, EntryPoint = "fftw_execute")]
        public static extern void execute(IntPtr plan);

        [DllImport(Library, EntryPoint = "fftw_destroy_plan")]
        public static extern void destroy_plan(IntPtr plan);
    }

    /// <summary>
    /// An FFTW-allocated array of doubles.
    /// </summary>
    public class fftw_array
    {
        internal readonly IntPtr handle;
        protected readonly int length;

        public fftw_array(int size)
            : this(size, 1)
        {
        }

        protected fftw_array(int size, int doublesPerItem)
        {
            // Counted in doubles: a complex array of 8 items holds 16.
            length = size * doublesPerItem;
            handle = fftw_native.malloc(new IntPtr(length * sizeof(double)));
        }

        ~fftw_array()
        {
            // Freed only when the object is finalized; there is no Dispose.
            fftw_native.free(handle);
        }

        public void SetData(double[] data)
        {
            // Copies at most length values; elements past data.Length keep their previous content.
            Marshal.Copy(data, 0, handle, Math.Min(data.Length, length));
        }
    }

    /// <summary>
    /// An FFTW-allocated array of complex numbers.
    /// </summary>
    public class fftw_complexarray : fftw_array
    {
        public fftw_complexarray(int size)
            : base(size, 2)
        {
            // Zero-filled at creation, since fftw_malloc does not clear memory.
            Marshal.Copy(new double[length], 0, handle, length);
        }

        public void SetData(Complex[] data)
        {
            // The whole buffer is written each time, so items beyond data.Length become zero.
            double[] values = new double[length];
            for (int i = 0; i < data.Length && 2 * i < length; i++)
            {
                values[2 * i] = data[i].Real;
                values[2 * i + 1] = data[i].Imaginary;
            }
            Marshal.Copy(values, 0, handle, length);
        }

        public void GetComplexs(Complex[] result)
        {
            double[] values = new double[length];
            Marshal.Copy(handle, values, 0, length);
            // Reads only as many items as result holds.
            for (int i = 0; i < result.Length && 2 * i < length; i++)
            {
                result[i] = new Complex(values[2 * i], values[2 * i + 1]);
            }
        }

        public void GetData_Real(double[] result)
        {
            double[] values = new double[length];
            Marshal.Copy(handle, values, 0, length);
            for (int i = 0; i < result.Length && 2 * i < length; i++)
            {
                // Keeps only real parts, as for a backward transform of a Hermitian spectrum; FFTW
                // leaves that output unnormalised, scaled by n.
                result[i] = values[2 * i];
            }
        }
    }

    public class fftw_plan
    {
        private readonly IntPtr handle;
        // The arrays are kept alive as long as the plan that uses them.
        private readonly fftw_array input, output;

        private fftw_plan(IntPtr handle_, fftw_array input_, fftw_array output_)
        {
            handle = handle_;
            input = input_;
            output = output_;
        }

        ~fftw_plan()
        {
            fftw_native.destroy_plan(handle);
        }

        /// <summary>
        /// Real input to the n / 2 + 1 complex outputs of the forward transform.
        /// </summary>
        public static fftw_plan dft_r2c_1d(int n, fftw_array input, fftw_complexarray output, fftw_flags flags)
        {
            // output must hold n / 2 + 1 complex values for n real inputs.
            return new fftw_plan(fftw_native.dft_r2c_1d(n, input.handle, output.handle, flags), input, output);
        }

        public static fftw_plan dft_1d(int n, fftw_complexarray input, fftw_complexarray output, fftw_direction direction, fftw_flags flags)
        {
            return new fftw_plan(fftw_native.dft_1d(n, input.handle, output.handle, direction, flags), input, output);
        }

        public void Execute()
        {
            fftw_native.execute(handle);
        }
    }
}
