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
        public complex(double re, double im) : this() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public complex(double re) : this() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double SquareRoot(double x) => default;

        // Some useful complex functions

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ExpImaginary(double theta) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex BilinearTransform(complex pz) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double asinh(double x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double acosh(double x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double atanh(double x) => default;


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double hypot(double a, double b) => default;

        /// <summary>
        /// np is passed separately from the array length, so the two can differ.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex EvaluatePolynomial(complex[] coeffs, int np, complex z) => default;

        /// <summary>
        /// The numerator and denominator arrays each take their own count, nz and np, so their
        /// lengths need not match.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex evaluate(complex[] topco, int nz, complex[] botco, int np, complex z) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSquare(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSqrt(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexExp(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex cconj(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexAdd(complex x, complex y) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexSubtract(complex x, complex y) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexNegate(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexMultiply(complex x, complex y) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex ComplexDivide(complex x, complex y) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator +(complex x, complex y) => default;


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator -(complex x, complex y) => default;


        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator -(complex x) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator *(complex x, complex y) => default;

        /// <summary>
        /// Only the complex-times-double order is declared, so a double on the left will not
        /// compile.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator *(complex x, double v) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator /(complex x, complex y) => default;

        /// <summary>
        /// Division by a real scalar has its own overload, separate from complex division.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static complex operator /(complex x, double v) => default;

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
