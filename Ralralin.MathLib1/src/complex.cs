using Sy = global::System;
using Sd = global::System.Diagnostics;
using Sr = global::System.Runtime;
using SpCo = global::System.Runtime.CompilerServices;
using SpIo = global::System.Runtime.InteropServices;
using SpS = global::System.Security;

namespace Ralralin.MathLib1 {
    // A complex number structure with operators

    public struct complex {
        /// <summary>
        /// Both parts are public mutable fields, so a value can be changed in place after
        /// construction.
        /// </summary>
        public double Real, Imaginary;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public complex(double re, double im) : this() { Real = re; Imaginary = im; }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public complex(double re) : this() { Real = re; Imaginary = 0.0d; }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double SquareRoot(double x) => Sy::Math.Sqrt(x);

        // Some useful complex functions

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ExpImaginary(double theta) => new complex(Sy::Math.Cos(theta), Sy::Math.Sin(theta));

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        // s-plane to z-plane for a prewarped frequency scaled to the sample rate: (2 + pz) / (2 - pz)
        public static complex BilinearTransform(complex pz) => (ctwo + pz) / (ctwo - pz);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double asinh(double x) => Sy::Math.Log(x + Sy::Math.Sqrt(x * x + 1.0d));

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double acosh(double x) => Sy::Math.Log(x + Sy::Math.Sqrt(x * x - 1.0d));

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double atanh(double x) => 0.5d * Sy::Math.Log((1.0d + x) / (1.0d - x));


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double hypot(double a, double b) {
            // Scaled by the larger part so that squaring does not overflow
            a = Sy::Math.Abs(a); b = Sy::Math.Abs(b);
            double big = Sy::Math.Max(a, b), small = Sy::Math.Min(a, b);
            if (big == 0.0d) return 0.0d;
            double r = small / big;
            return big * Sy::Math.Sqrt(1.0d + r * r);
        }

        /// <summary>
        /// np is passed separately from the array length, so the two can differ.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex EvaluatePolynomial(complex[] coeffs, int np, complex z) {
            // Horner's rule, coeffs[i] going with z^i
            complex sum = czero;
            for (int i = np; i >= 0; i--) sum = sum * z + coeffs[i];
            return sum;
        }

        /// <summary>
        /// The numerator and denominator arrays each take their own count, nz and np, so their
        /// lengths need not match.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex evaluate(complex[] topco, int nz, complex[] botco, int np, complex z) => EvaluatePolynomial(topco, nz, z) / EvaluatePolynomial(botco, np, z);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSquare(complex x) => x * x;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSqrt(complex x) {
            // Principal root: real part never negative
            double r = hypot(x.Real, x.Imaginary);
            double re = Sy::Math.Sqrt(0.5d * (r + x.Real));
            double im = Sy::Math.Sqrt(0.5d * (r - x.Real));
            return new complex(re, x.Imaginary < 0.0d ? -im : im);
        }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexExp(complex x) => ExpImaginary(x.Imaginary) * Sy::Math.Exp(x.Real);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex cconj(complex x) => new complex(x.Real, -x.Imaginary);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexAdd(complex x, complex y) => new complex(x.Real + y.Real, x.Imaginary + y.Imaginary);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSubtract(complex x, complex y) => new complex(x.Real - y.Real, x.Imaginary - y.Imaginary);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexNegate(complex x) => new complex(-x.Real, -x.Imaginary);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexMultiply(complex x, complex y) => new complex(x.Real * y.Real - x.Imaginary * y.Imaginary, x.Real * y.Imaginary + x.Imaginary * y.Real);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexDivide(complex x, complex y) {
            double mag = y.Real * y.Real + y.Imaginary * y.Imaginary;
            return new complex((x.Real * y.Real + x.Imaginary * y.Imaginary) / mag, (x.Imaginary * y.Real - x.Real * y.Imaginary) / mag);
        }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator +(complex x, complex y) => ComplexAdd(x, y);


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator -(complex x, complex y) => ComplexSubtract(x, y);


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator -(complex x) => ComplexNegate(x);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator *(complex x, complex y) => ComplexMultiply(x, y);

        /// <summary>
        /// Only the complex-times-double order is declared, so a double on the left will not
        /// compile.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator *(complex x, double v) => new complex(x.Real * v, x.Imaginary * v);

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator /(complex x, complex y) => ComplexDivide(x, y);

        /// <summary>
        /// Division by a real scalar has its own overload, separate from complex division.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator /(complex x, double v) => new complex(x.Real / v, x.Imaginary / v);

        /// <summary>
        /// These shared constants are static fields, not readonly, so any caller can overwrite them
        /// for every user of the type.
        /// </summary>
        public static complex cmone;
        public static complex czero;
        public static complex cone;
        public static complex ctwo;
        public static complex chalf;

        // There's a static ctor that initializes the constants

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        static complex() {
            // The static constructor assigns each constant once, before the type is first used.
            // Until then they hold the default zero value.
            cmone = new complex(-1.0d, 0.0d);
            czero = new complex(0.0d, 0.0d);
            cone = new complex(1.0d, 0.0d);
            ctwo = new complex(2.0d, 0.0d);
            // chalf is set to 0.5 with a zero imaginary part, like the other real-valued
            // constants.
            chalf = new complex(0.5d, 0.0d);
        }
    }
}
