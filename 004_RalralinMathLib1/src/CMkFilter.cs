using SpCo = global::System.Runtime.CompilerServices;

namespace Ralralin.MathLib1 {
    public class CMkFilter {
        /// <summary>
        /// MAXORDER (10) is half of MAXPOLES (20), which leaves room for two poles per order step.
        /// </summary>
        public const int MAXORDER = 10;
        public const int MAXPOLES = 20;
        /// <summary>
        /// EPS is 1e-6, a tolerance for floating-point comparisons.
        /// </summary>
        public const double EPS = 1.0E-6;
        /// <summary>
        /// This default is shared by every instance. defaultSpecsSet records whether it has been
        /// assigned.
        /// </summary>
        private static FilterSpecs defaultSpecs;
        private static bool defaultSpecsSet;
        private FilterSpecs specs;
        private bool prepared;
        private double rawAlpha1;
        private double rawAlpha2;
        private complex dcGain;
        private complex fcGain;
        private complex hfGain;
        private double warpedAlpha1;
        private double warpedAlpha2;
        /// <summary>
        /// Declared uint, while NumberOfPoles and GetNbPoles return int.
        /// </summary>
        private uint poleCount;
        /// <summary>
        /// Separate pole-zero sets are kept for the s-plane and the z-plane.
        /// </summary>
        private PoleZeroRep sPlane;
        private PoleZeroRep zPlane;
        private double[] xCoeffs;
        private double[] yCoeffs;
        private double qFactor;
        private double centerGainValue;
        private double centerPhaseValue;
        private double dcGainValue;
        private double dcPhaseValue;
        private double hfGainValue;
        private double hfPhaseValue;
        /// <summary>
        /// A flat table shared by all instances and filled once in the static constructor.
        /// </summary>
        private static complex[] besselPoles;

        // Constructor

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public CMkFilter(FilterSpecs aFilterSpecs) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static FilterSpecs GetDefaultFilter() => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static void SetDefaultFilter(FilterSpecs aFilterSpecs) { }

        // retourne le résultat du calcul

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public bool MakeFilter() => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ReportError(string message) { }

        // Public functions for the user interface

        // True when a filter has been prepared
        public bool FilterPrepared {
            // FilterPrepared and IsFilterPrepared both expose the prepared state, one as a
            // property and one as a method.
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // check if filter is ok

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public bool IsFilterPrepared() => default;

        // determine Gain of response
        public double Gain {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // calcul le gain au centre de la bande passante
        public double GainAtCenter {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        public double PhaseAtCenter {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // calcul le gain en continu
        public double GainAtDC {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }
        public double PhaseAtDC {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // calcul le gain en haute fréquence  Fs/2
        public double GainAtHF {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        public double PhaseAtHF {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // returns the nuber of active poles in the filter
        public int NumberOfPoles {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public int GetNbPoles() => default;

        // returns the gain at the center of the filter
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public double GetCenterGain() => default;

        // get a copy of the filter tables X and Y
        public double[] X_Coeffs {
            // X_Coeffs and Y_Coeffs hand out arrays. GetCoeffsTables writes into arrays the caller
            // supplies.
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }
        public double[] Y_Coeffs {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        /// <summary>
        /// The caller allocates both arrays, so they must be large enough to hold the tables.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public void GetCoeffsTables(double[] x_coeffs, double[] y_coeffs) { }

        public double Q_factor {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;

            // Q_factor is the only writable property in this class.
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            set { }
        }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool ComputeSPlane() => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ChoosePole(complex pole) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void NormalizeFilter() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ComputeZBilinear() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ComputeZMatched() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool ConvertToZPlane() => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool ExpandPolynomials() => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool ComputeCoefficients() => default;

        /// <summary>
        /// The roots are written into the array the caller passes in, and the bool reports the
        /// outcome.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool FindRoots(complex[] coefficients, int order, complex[] roots) => default;

        /// <summary>
        /// count is passed separately from the array length, so only part of the coefficients array
        /// may be used.
        /// </summary>
        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void MultiplyIn(complex root, int count, complex[] coefficients) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ResetTables() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private bool IsValidFrequency(double frequency) => default;


        // static ctor

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        static CMkFilter() {
            // Set explicitly to false so the shared default counts as unset until SetDefaultFilter
            // is called.
            defaultSpecsSet = false;
            // 30 entries in one flat array, with no per-order index stored alongside it. Code that
            // reads it depends on the order of the entries.
            besselPoles = new complex[] {
            new complex(-1.0d, 0.0d), new complex(-0.8660254d, -0.5d), new complex(-0.9416d, 0.0d), new complex(-0.7456404d, -0.7113666d),
            new complex(-0.9047588d, -0.2709187d), new complex(-0.6572112d, -0.8301614d), new complex(-0.9264421d, 0.0d), new complex(-0.8515536d, -0.4427175d),
            new complex(-0.5905759d, -0.9072068d), new complex(-0.9093907d, -0.1856964d), new complex(-0.7996542d, -0.5621717d), new complex(-0.5385527d, -0.9616877d),
            new complex(-0.9194872d, 0.0d), new complex(-0.8800029d, -0.3216653d), new complex(-0.7527355d, -0.6504696d), new complex(-0.4966917d, -1.002509d),
            new complex(-0.9096832d, -0.1412438d), new complex(-0.8473251d, -0.4259018d), new complex(-0.7111382d, -0.7186517d), new complex(-0.462174d, -1.034389d),
            new complex(-0.9154958d, 0.0d), new complex(-0.8911217d, -0.2526581d), new complex(-0.8148021d, -0.5085816d), new complex(-0.6743623d, -0.7730546d),
            new complex(-0.4331416d, -1.060074d), new complex(-0.9091347d, -0.1139583d), new complex(-0.868846d, -0.3430008d), new complex(-0.7837694d, -0.5759148d),
            new complex(-0.6417514d, -0.8175836d), new complex(-0.4083221d, -1.081275d)};
        }
    }
}
