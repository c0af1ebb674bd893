using Sy = global::System;
using Sd = global::System.Diagnostics;
using Sr = global::System.Runtime;
using SpCo = global::System.Runtime.CompilerServices;
using SpIo = global::System.Runtime.InteropServices;
using SpS = global::System.Security;

namespace Ralralin.MathLib1 {
    public class LinearSystem {
        /// <summary>
        /// pivots and rank are set per instance, so each system size needs its own LinearSystem.
        /// </summary>
        private int[] pivots;
        private int rank;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public LinearSystem(int rang) { }

        /// <summary>
        /// The matrix is a flat one-dimensional array, unlike CalculateDeterminant, which takes a
        /// two-dimensional one.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public void ressystem(double[] MAT, double[] B, double[] X) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private int FindPivot(double[] matrix, int column) => default;

        /// <summary>
        /// Operates on the flat matrix, so rows are located through the rank held by the instance.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void SwapRows(double[] matrix, int row1, int row2) { }

        /// <summary>
        /// Takes a two-dimensional array, matching CalculateDeterminant rather than ressystem.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private double Cofactor(double[,] matrix, int row, int column) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public double CalculateDeterminant(double[,] Mat) => default;
    }
}
