using Ralralin.MathLib1;
using Sy = global::System;
using Sd = global::System.Diagnostics;
using Sr = global::System.Runtime;
using SpCo = global::System.Runtime.CompilerServices;
using SpIo = global::System.Runtime.InteropServices;
using SpS = global::System.Security;

namespace Ralralin.MathLib1 {
    public partial class FIRfilter {
        /// <summary>
        /// This MAXORDER (100) is separate from CMkFilter.MAXORDER (10) and is unrelated to it.
        /// </summary>
        public const int MAXORDER = 100;
        private FilterSpecs filterSpecs;
        /// <summary>
        /// The delegate may be null, which is its default in the constructor.
        /// </summary>
        private FIRfilter.GetSourceDataDlg getDataDlg;
        private double[] coefficients;
        /// <summary>
        /// The buffer and currentValue hold state between calls, so one instance serves one input
        /// stream.
        /// </summary>
        private double[] buffer;
        private double gain;
        private double lowCutoff;
        private double highCutoff;
        private double currentValue;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public FIRfilter(FilterSpecs filterSpecs, FIRfilter.GetSourceDataDlg getDataDlg = null) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public static FilterSpecs GetDefaultFilter() => default;

        // create table of coeffs

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void CreateCoefficients() { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private void ApplyWindowing() { }

        public FIRfilter.GetSourceDataDlg GetDataDlg {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;

            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            set { }
        }

        // calcul the gain of the filter
        public double Gain {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // access to coefficients tab

        public double[] Coefficients {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // return order of filter
        public int Order {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        // return width of filter
        public int Width {
            [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
            get => default;
        }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        private double ComputeWindow(double x) => default;

        // filtrage

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        [SpCo::SpecialName]
        private void AddValue(double value) { }

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public double CalValue(int index) => default;

        [SpCo::MethodImpl(SpCo::MethodImplOptions.NoInlining)]
        public bool CalValue(int index, FIRfilter.GetParamSourceDataDlg getData, object param1, int param2, out double filteredValue) {
            // The out parameter must be assigned on every path before returning.
            filteredValue = default;
            return default;
        }
    }
}
