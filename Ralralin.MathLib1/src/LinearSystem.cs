/*
 * Solves square linear systems of the size fixed at construction, with the matrix stored row after
 * row in a flat array. It also computes determinants of two-dimensional arrays by cofactor
 * expansion. ressystem works on copies, so MAT and B are left unchanged, and it writes the
 * solution into X in the original order of the unknowns.
 */
using System;

namespace Ralralin.MathLib1 {
    public class LinearSystem {
        private int[] pivots;
        private int rank;

        /// <summary>
        /// rang is the number of unknowns: MAT needs rang × rang entries, B and X rang each.
        /// </summary>
        public LinearSystem(int rang) {
            rank = rang;
            pivots = new int[rang];
        }

        public void ressystem(double[] MAT, double[] B, double[] X) {
            // Gaussian elimination with partial pivoting on copies, then back substitution
            double[] m = (double[])MAT.Clone();
            double[] b = (double[])B.Clone();
            // pivots[i] ends as the index of the original row that sits in position i.
            for (int i = 0; i < rank; i++) pivots[i] = i;
            for (int col = 0; col < rank; col++) {
                int p = FindPivot(m, col);
                if (p != col) {
                    SwapRows(m, col, p);
                    double t = b[col]; b[col] = b[p]; b[p] = t;
                    int k = pivots[col]; pivots[col] = pivots[p]; pivots[p] = k;
                }
                for (int row = col + 1; row < rank; row++) {
                    // A singular matrix leaves a zero pivot here, and the double divisions yield
                    // infinite or NaN values instead of an exception.
                    double f = m[row * rank + col] / m[col * rank + col];
                    for (int j = col; j < rank; j++) m[row * rank + j] -= f * m[col * rank + j];
                    b[row] -= f * b[col];
                }
            }
            // Back substitution runs from the last row up, so each X[j] it reads is already final.
            for (int row = rank - 1; row >= 0; row--) {
                double sum = b[row];
                for (int j = row + 1; j < rank; j++) sum -= m[row * rank + j] * X[j];
                X[row] = sum / m[row * rank + row];
            }
        }

        private int FindPivot(double[] matrix, int column) {
            // Row, from the diagonal down, with the largest absolute value in the column
            int best = column;
            for (int row = column + 1; row < rank; row++)
                if (Math.Abs(matrix[row * rank + column]) > Math.Abs(matrix[best * rank + column])) best = row;
            return best;
        }

        private void SwapRows(double[] matrix, int row1, int row2) {
            for (int j = 0; j < rank; j++) {
                double t = matrix[row1 * rank + j];
                matrix[row1 * rank + j] = matrix[row2 * rank + j];
                matrix[row2 * rank + j] = t;
            }
        }

        private double Cofactor(double[,] matrix, int row, int column) {
            int n = matrix.GetLength(0);
            double[,] minor = new double[n - 1, n - 1];
            for (int i = 0, mi = 0; i < n; i++) {
                if (i == row) continue;
                for (int j = 0, mj = 0; j < n; j++) {
                    if (j == column) continue;
                    minor[mi, mj++] = matrix[i, j];
                }
                mi++;
            }
            // The sign alternates with row + column, as the cofactor definition needs.
            return ((row + column) % 2 == 0 ? 1.0d : -1.0d) * CalculateDeterminant(minor);
        }

        public double CalculateDeterminant(double[,] Mat) {
            // Cofactor expansion along the first row
            int n = Mat.GetLength(0);
            // For [[a, b], [c, d]] the expansion gives a·d − b·c; the work grows factorially with
            // the size.
            if (n == 1) return Mat[0, 0];
            double det = 0.0d;
            for (int j = 0; j < n; j++) det += Mat[0, j] * Cofactor(Mat, 0, j);
            return det;
        }
    }
}
