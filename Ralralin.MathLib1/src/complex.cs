/*
 * A value-type complex number with arithmetic operators and the helpers the filter design uses:
 * unit exponentials, the principal square root, a modulus that avoids overflow, Horner evaluation
 * and the bilinear map. The shared constants are public static fields set once in the static
 * constructor. A default instance is 0 + 0i.
 */
using System;

namespace Ralralin.MathLib1 {
    // A complex number structure with operators

    public struct complex {
        public double Real, Imaginary;

        public complex(double re, double im) : this() { Real = re; Imaginary = im; }

        public complex(double re) : this() { Real = re; Imaginary = 0.0d; }

        public static double SquareRoot(double x) => Math.Sqrt(x);

        // Some useful complex functions

        public static complex ExpImaginary(double theta) => new complex(Math.Cos(theta), Math.Sin(theta));

        // s-plane to z-plane for a prewarped frequency scaled to the sample rate: (2 + pz) / (2 - pz)
        public static complex BilinearTransform(complex pz) => (ctwo + pz) / (ctwo - pz);

        public static double asinh(double x) => Math.Log(x + Math.Sqrt(x * x + 1.0d));

        /// <summary>
        /// Defined for x ≥ 1; a smaller x makes the square root NaN.
        /// </summary>
        public static double acosh(double x) => Math.Log(x + Math.Sqrt(x * x - 1.0d));

        /// <summary>
        /// Defined for |x| &lt; 1; x = 1 gives infinity.
        /// </summary>
        public static double atanh(double x) => 0.5d * Math.Log((1.0d + x) / (1.0d - x));


        public static double hypot(double a, double b) {
            // Scaled by the larger part so that squaring does not overflow
            a = Math.Abs(a); b = Math.Abs(b);
            double big = Math.Max(a, b), small = Math.Min(a, b);
            // Both parts zero would give 0/0, so that case returns first.
            if (big == 0.0d) return 0.0d;
            double r = small / big;
            // For (3, 4): big 4, r 0.75, 4 · sqrt(1.5625) = 5.
            return big * Math.Sqrt(1.0d + r * r);
        }

        public static complex EvaluatePolynomial(complex[] coeffs, int np, complex z) {
            // Horner's rule, coeffs[i] going with z^i
            complex sum = czero;
            // Degree np needs np + 1 coefficients; [1, 2, 3] at z = 2 runs 3, 8, 17.
            for (int i = np; i >= 0; i--) sum = sum * z + coeffs[i];
            return sum;
        }

        /// <summary>
        /// A root of the denominator makes this a division by zero.
        /// </summary>
        public static complex evaluate(complex[] topco, int nz, complex[] botco, int np, complex z) => EvaluatePolynomial(topco, nz, z) / EvaluatePolynomial(botco, np, z);

        public static complex ComplexSquare(complex x) => x * x;

        public static complex ComplexSqrt(complex x) {
            // Principal root: real part never negative
            double r = hypot(x.Real, x.Imaginary);
            // For -4: r = 4, real part sqrt(0) = 0, imaginary part sqrt(4) = 2, giving 2i.
            double re = Math.Sqrt(0.5d * (r + x.Real));
            double im = Math.Sqrt(0.5d * (r - x.Real));
            return new complex(re, x.Imaginary < 0.0d ? -im : im);
        }

        /// <summary>
        /// exp(a + ib) = e^a (cos b + i sin b).
        /// </summary>
        public static complex ComplexExp(complex x) => ExpImaginary(x.Imaginary) * Math.Exp(x.Real);

        public static complex cconj(complex x) => new complex(x.Real, -x.Imaginary);

        public static complex ComplexAdd(complex x, complex y) => new complex(x.Real + y.Real, x.Imaginary + y.Imaginary);

        public static complex ComplexSubtract(complex x, complex y) => new complex(x.Real - y.Real, x.Imaginary - y.Imaginary);

        public static complex ComplexNegate(complex x) => new complex(-x.Real, -x.Imaginary);

        public static complex ComplexMultiply(complex x, complex y) => new complex(x.Real * y.Real - x.Imaginary * y.Imaginary, x.Real * y.Imaginary + x.Imaginary * y.Real);

        public static complex ComplexDivide(complex x, complex y) {
            // A zero divisor makes mag 0 and both parts infinite or NaN.
            double mag = y.Real * y.Real + y.Imaginary * y.Imaginary;
            return new complex((x.Real * y.Real + x.Imaginary * y.Imaginary) / mag, (x.Imaginary * y.Real - x.Real * y.Imaginary) / mag);
        }

        public static complex operator +(complex x, complex y) => ComplexAdd(x, y);


        public static complex operator -(complex x, complex y) => ComplexSubtract(x, y);


        public static complex operator -(complex x) => ComplexNegate(x);

        public static complex operator *(complex x, complex y) => ComplexMultiply(x, y);

        /// <summary>
        /// Scales by a real; no double * complex form exists, so the real goes on the right.
        /// </summary>
        public static complex operator *(complex x, double v) => new complex(x.Real * v, x.Imaginary * v);

        public static complex operator /(complex x, complex y) => ComplexDivide(x, y);

        public static complex operator /(complex x, double v) => new complex(x.Real / v, x.Imaginary / v);

        public static complex cmone;
        public static complex czero;
        public static complex cone;
        public static complex ctwo;
        public static complex chalf;

        // There's a static ctor that initializes the constants

        static complex() {
            cmone = new complex(-1.0d, 0.0d);
            czero = new complex(0.0d, 0.0d);
            cone = new complex(1.0d, 0.0d);
            ctwo = new complex(2.0d, 0.0d);
            chalf = new complex(0.5d, 0.0d);
        }
    }
}
