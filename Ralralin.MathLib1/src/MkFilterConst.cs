namespace Ralralin.MathLib1
{
        public struct MkFilterConst
        {
            public const int MAXORDER = 10;//specifies the maximum allowed filter order.
            public const int MAXPOLES = 20;//specifies the maximum number of complex poles allowed.
            /// <summary>
            /// Tolerance for near-zero comparisons in floating-point filter calculations.
            /// </summary>
            public const double EPS = 1E-6;
        }
}
