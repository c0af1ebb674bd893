/*
 * Helpers for 3D geometry on arrays whose first three elements are x, y and z: distances, norms,
 * cross products, angle conversions, 3 × 3 matrix products and inverse, and rotation matrices.
 * Rotation matrices come from yaw, pitch and roll through SetRotatMatrix. The float and int
 * builders convert its result, the int one into fixed point that the int TransformVector divides
 * back out. Methods with an output array compute into locals first where that output may also be
 * an input.
 */
using System;

namespace Ralralin.MathLib1 {
    public class VectUtilities {
        public VectUtilities() { }
        /// <summary>
        /// Counts digits after the decimal point of value as a decimal: 2.125 becomes 21.25, 212.5
        /// then 2125, giving 3. Casting NaN, an infinity or a magnitude beyond decimal's range
        /// throws OverflowException.
        /// </summary>
        public static int GetNumberDecimalDigits(double value) {
            decimal d = Math.Abs((decimal)value);
            int digits = 0;
            while (d != decimal.Truncate(d)) { d *= 10m; digits++; }
            return digits;
        }

        public static double dgtord(double degre) => degre * Math.PI / 180.0d;

        /// <summary>
        /// 90 degrees give 100 grades.
        /// </summary>
        public static double DegreesToGrades(double degre) => degre * 400.0d / 360.0d;

        public static double rdtodg(double radian) => radian * 180.0d / Math.PI;

        /// <summary>
        /// Pi radians give 200 grades.
        /// </summary>
        public static double RadiansToGrades(double radian) => radian * 200.0d / Math.PI;

        /// <summary>
        /// Widens to double, measures, then narrows the result.
        /// </summary>
        public static float CalcDistance3D(float[] a, float[] b) => (float)CalcDistance3D(new double[] { a[0], a[1], a[2] }, new double[] { b[0], b[1], b[2] });

        public static double CalcDistance3D(double[] a, double[] b) => norme(new double[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] });

        public static void TransformVector(double[,] matrix, double[] src, double[] dest) {
            // dest = matrix x src; src is copied first so that dest may be src
            double x = src[0], y = src[1], z = src[2];
            for (int i = 0; i < 3; i++) dest[i] = matrix[i, 0] * x + matrix[i, 1] * y + matrix[i, 2] * z;
        }

        public static void TransformVector(float[,] matrix, float[] src, float[] dest) {
            float x = src[0], y = src[1], z = src[2];
            for (int i = 0; i < 3; i++) dest[i] = matrix[i, 0] * x + matrix[i, 1] * y + matrix[i, 2] * z;
        }

        public static void TransformVector(double[,] matrix, float[] src, float[] dest) {
            double x = src[0], y = src[1], z = src[2];
            for (int i = 0; i < 3; i++) dest[i] = (float)(matrix[i, 0] * x + matrix[i, 1] * y + matrix[i, 2] * z);
        }

        public static void TransformVector(int[,] matrix, double[] src, double[] dest) {
            // The int matrix holds fixed-point values scaled by IntMatrixScale, as SetIntRotatMatrix makes them
            double x = src[0], y = src[1], z = src[2];
            // An element of 16384 stands for 1.0, so 8192 scales a component by one half.
            for (int i = 0; i < 3; i++) dest[i] = (matrix[i, 0] * x + matrix[i, 1] * y + matrix[i, 2] * z) / IntMatrixScale;
        }

        public static void TransformVector(float[,] matrix, double[] src, double[] dest) {
            double x = src[0], y = src[1], z = src[2];
            for (int i = 0; i < 3; i++) dest[i] = matrix[i, 0] * x + matrix[i, 1] * y + matrix[i, 2] * z;
        }

        public static void SetRotatMatrix(double[,] matrix, double psi, double theta, double phi) {
            // Angles in radians; matrix = Rz(psi) x Ry(theta) x Rx(phi) (yaw, pitch, roll)
            double cps = Math.Cos(psi), sps = Math.Sin(psi);
            double cth = Math.Cos(theta), sth = Math.Sin(theta);
            double cph = Math.Cos(phi), sph = Math.Sin(phi);
            matrix[0, 0] = cps * cth; matrix[0, 1] = cps * sth * sph - sps * cph; matrix[0, 2] = cps * sth * cph + sps * sph;
            matrix[1, 0] = sps * cth; matrix[1, 1] = sps * sth * sph + cps * cph; matrix[1, 2] = sps * sth * cph - cps * sph;
            matrix[2, 0] = -sth; matrix[2, 1] = cth * sph; matrix[2, 2] = cth * cph;
        }

        public static void SetIntRotatMatrix(int[,] matrix, int psi, int theta, int phi) {
            // Angles in whole degrees; elements scaled by IntMatrixScale and rounded
            double[,] m = new double[3, 3];
            // Whole-degree angles are converted to radians before the double matrix is built.
            SetRotatMatrix(m, dgtord(psi), dgtord(theta), dgtord(phi));
            // Math.Round sends halves to even; cos 60° = 0.5 becomes 8192, and every element lies
            // between -16384 and 16384.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) matrix[i, j] = (int)Math.Round(m[i, j] * IntMatrixScale);
        }

        private const int IntMatrixScale = 16384;

        public static void SetFloatRotatMatrix(float[,] matrix, float psi, float theta, float phi) {
            double[,] m = new double[3, 3];
            // Unlike SetIntRotatMatrix, these angles are already in radians.
            SetRotatMatrix(m, psi, theta, phi);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) matrix[i, j] = (float)m[i, j];
        }

        public static void dmatplan(double[] V1, double[] V2, double[,] matrice) {
            // Rows: the unit vector of V1, the unit vector in the plane perpendicular to it, the plane's normal
            double[] u = new double[3], v = new double[3], w = new double[3];
            // A zero V1, or V1 parallel to V2, makes a norm zero, and the divisions then give NaN.
            double n1 = norme(V1);
            for (int i = 0; i < 3; i++) u[i] = V1[i] / n1;
            prd_vec(V1, V2, w);
            double nw = norme(w);
            for (int i = 0; i < 3; i++) w[i] /= nw;
            // v = w × u completes a right-handed frame, with u × v = w.
            prd_vec(w, u, v);
            for (int j = 0; j < 3; j++) { matrice[0, j] = u[j]; matrice[1, j] = v[j]; matrice[2, j] = w[j]; }
        }

        public static void prd_vec(double[] V1, double[] V2, double[] V) {
            // All three components are computed before V is written, so V may be V1 or V2.
            double x = V1[1] * V2[2] - V1[2] * V2[1], y = V1[2] * V2[0] - V1[0] * V2[2], z = V1[0] * V2[1] - V1[1] * V2[0];
            V[0] = x; V[1] = y; V[2] = z;
        }

        public static void prd_vec_f(float[] V1, float[] V2, float[] V) {
            float x = V1[1] * V2[2] - V1[2] * V2[1], y = V1[2] * V2[0] - V1[0] * V2[2], z = V1[0] * V2[1] - V1[1] * V2[0];
            V[0] = x; V[1] = y; V[2] = z;
        }

        public static void add_vec_f(float[] V1, float[] V2, float[] V) {
            for (int i = 0; i < 3; i++) V[i] = V1[i] + V2[i];
        }

        public static void sub_vec_f(float[] V1, float[] V2, float[] V) {
            for (int i = 0; i < 3; i++) V[i] = V1[i] - V2[i];
        }

        public static void scale_vec_f(float[] V, float scale) {
            for (int i = 0; i < 3; i++) V[i] *= scale;
        }

        public static void norme_vec_f(float[] V, float[] VN) {
            float n = norme_f(V);
            // A zero vector gives 0/0, that is NaN, in every component.
            for (int i = 0; i < 3; i++) VN[i] = V[i] / n;
        }

        public static double norme(double[] V) => Math.Sqrt(V[0] * V[0] + V[1] * V[1] + V[2] * V[2]);

        public static float norme_f(float[] V) => (float)Math.Sqrt(V[0] * V[0] + V[1] * V[1] + V[2] * V[2]);

        public static void makeMatrixFrom3Vect(float[,] M, float[] a, float[] b, float[] c) {
            // a, b and c become the columns of M
            for (int i = 0; i < 3; i++) { M[i, 0] = a[i]; M[i, 1] = b[i]; M[i, 2] = c[i]; }
        }

        public static void prd_vec_16(short[] V1, short[] V2, short[] V) {
            // Products are taken in int; the casts keep the low 16 bits, so results outside the
            // short range wrap in an unchecked context.
            int x = V1[1] * V2[2] - V1[2] * V2[1], y = V1[2] * V2[0] - V1[0] * V2[2], z = V1[0] * V2[1] - V1[1] * V2[0];
            V[0] = (short)x; V[1] = (short)y; V[2] = (short)z;
        }

        public static double NormInt16(short[] V) => CalcNormInt16(V);

        public static double CalcNormInt16(short[] V) => norme(new double[] { V[0], V[1], V[2] });

        public static double CalcNormInt32(int[] V) => norme(new double[] { V[0], V[1], V[2] });

        public static double calcNorme(double[] V) => norme(V);

        public static void matinv3(double[,] src, double[,] dest) {
            // Adjugate divided by the determinant; src is read whole before dest is written
            double[,] a = (double[,])src.Clone();
            double det = a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
                       - a[0, 1] * (a[1, 0] * a[2, 2] - a[1, 2] * a[2, 0])
                       + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) {
                    // Cyclic indices give each cofactor its sign with no sign term and place it
                    // transposed: dest[i, j] is the cofactor of a[j, i] over det, and a zero
                    // determinant gives infinite or NaN entries.
                    int r1 = (j + 1) % 3, r2 = (j + 2) % 3, c1 = (i + 1) % 3, c2 = (i + 2) % 3;
                    dest[i, j] = (a[r1, c1] * a[r2, c2] - a[r1, c2] * a[r2, c1]) / det;
                }
        }

        /// <summary>
        /// A zero vector makes the denominator zero and the result NaN.
        /// </summary>
        public static double cos_ang(double[] V1, double[] V2) => (V1[0] * V2[0] + V1[1] * V2[1] + V1[2] * V2[2]) / (norme(V1) * norme(V2));
    }
}
