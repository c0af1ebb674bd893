using Sy = global::System;
using Sd = global::System.Diagnostics;
using Sr = global::System.Runtime;
using SpCo = global::System.Runtime.CompilerServices;
using SpIo = global::System.Runtime.InteropServices;
using SpS = global::System.Security;

namespace Ralralin.MathLib1 {
    /// <summary>
    /// All members are static, yet a public constructor still allows instances to be created.
    /// </summary>
    public class VectUtilities {
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public VectUtilities() { }
        /// <summary>
        /// The number of digits is returned as an int.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static int GetNumberDecimalDigits(double value) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double dgtord(double degre) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double DegreesToGrades(double degre) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double rdtodg(double radian) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double RadiansToGrades(double radian) => default;

        /// <summary>
        /// The float and double overloads each take two arrays and return a value of the same
        /// element type.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static float CalcDistance3D(float[] a, float[] b) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double CalcDistance3D(double[] a, double[] b) => default;

        /// <summary>
        /// The matrix and vector element types vary across overloads, and the int matrix overloads
        /// take double vectors.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void TransformVector(double[,] matrix, double[] src, double[] dest) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void TransformVector(float[,] matrix, float[] src, float[] dest) { }

        /// <summary>
        /// A double matrix is applied to float vectors, so the results are stored back as float.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void TransformVector(double[,] matrix, float[] src, float[] dest) { }

        /// <summary>
        /// The matrix is integer-valued while the source and destination are double.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void TransformVector(int[,] matrix, double[] src, double[] dest) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void TransformVector(float[,] matrix, double[] src, double[] dest) { }

        /// <summary>
        /// The three angles are passed in the order psi, theta, phi.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void SetRotatMatrix(double[,] matrix, double psi, double theta, double phi) { }

        /// <summary>
        /// The int variant takes both an int matrix and int angles.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void SetIntRotatMatrix(int[,] matrix, int psi, int theta, int phi) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void SetFloatRotatMatrix(float[,] matrix, float psi, float theta, float phi) { }

        /// <summary>
        /// Two vectors go in and the matrix is filled in place.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void dmatplan(double[] V1, double[] V2, double[,] matrice) { }

        /// <summary>
        /// The result goes into V, which the caller supplies. Whether V may be the same array as an
        /// input is not declared.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void prd_vec(double[] V1, double[] V2, double[] V) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void prd_vec_f(float[] V1, float[] V2, float[] V) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void add_vec_f(float[] V1, float[] V2, float[] V) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void sub_vec_f(float[] V1, float[] V2, float[] V) { }

        /// <summary>
        /// Scales V in place rather than writing to a separate output.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void scale_vec_f(float[] V, float scale) { }

        /// <summary>
        /// Writes to VN and leaves V as given.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void norme_vec_f(float[] V, float[] VN) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double norme(double[] V) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static float norme_f(float[] V) => default;

        /// <summary>
        /// The three vectors fill a caller-supplied 3x3 float matrix.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void makeMatrixFrom3Vect(float[,] M, float[] a, float[] b, float[] c) { }

        /// <summary>
        /// A 16-bit variant whose result vector is also short.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void prd_vec_16(short[] V1, short[] V2, short[] V) { }

        /// <summary>
        /// NormInt16 and CalcNormInt16 have the same signature, but they are separate methods.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double NormInt16(short[] V) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double CalcNormInt16(short[] V) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double CalcNormInt32(int[] V) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double calcNorme(double[] V) => default;

        /// <summary>
        /// The result is written into dest, which the caller supplies.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void matinv3(double[,] src, double[,] dest) { }

        /// <summary>
        /// Takes two double vectors and returns a double.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static double cos_ang(double[] V1, double[] V2) => default;
    }
}
