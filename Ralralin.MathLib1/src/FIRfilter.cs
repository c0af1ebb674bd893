using Ralralin.MathLib1;
using System;

namespace Ralralin.MathLib1 {
    public partial class FIRfilter {
        /// <summary>
        /// This MAXORDER (100) is separate from CMkFilter.MAXORDER (10) and is unrelated to it.
        /// </summary>
        public const int MAXORDER = 100;

        /// <summary>
        /// Gives the source sample at index.
        /// </summary>
        public delegate double GetSourceDataDlg(int index);

        /// <summary>
        /// Gives the source sample at index of the source that param1 and param2 name; false when
        /// that sample is missing.
        /// </summary>
        public delegate bool GetParamSourceDataDlg(object param1, int param2, int index, out double value);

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

        public FIRfilter(FilterSpecs filterSpecs, FIRfilter.GetSourceDataDlg getDataDlg = null) {
            this.filterSpecs = filterSpecs;
            this.getDataDlg = getDataDlg;
            lowCutoff = filterSpecs.corner1 / filterSpecs.sampleRate;
            highCutoff = filterSpecs.corner2 / filterSpecs.sampleRate;
            CreateCoefficients();
            buffer = new double[Width];
            currentValue = 0.0d;
        }

        public static FilterSpecs GetDefaultFilter() => new FilterSpecs(MkFilterType.FIR, MkFilterMode.kLowPass, FilterWindowMode.Hamming, 20, 100.0d);

        // create table of coeffs

        private void CreateCoefficients() {
            // Windowed sinc centred on order / 2; high-pass and band-stop by spectral inversion
            int order = filterSpecs.order;
            coefficients = new double[order + 1];
            bool band = filterSpecs.passMode == MkFilterMode.kBandPass || filterSpecs.passMode == MkFilterMode.kBandStop;
            for (int k = 0; k <= order; k++) {
                double n = k - order / 2.0d;
                double h = band ? LowPassTap(highCutoff, n) - LowPassTap(lowCutoff, n) : LowPassTap(lowCutoff, n);
                if (filterSpecs.passMode == MkFilterMode.kHighPass || filterSpecs.passMode == MkFilterMode.kBandStop)
                    h = (n == 0.0d ? 1.0d : 0.0d) - h;
                coefficients[k] = h;
            }
            ApplyWindowing();
            // gain is the pass-band gain of the windowed taps, by which they are then divided
            double f = filterSpecs.passMode == MkFilterMode.kHighPass ? 0.5d
                     : filterSpecs.passMode == MkFilterMode.kBandPass ? 0.5d * (lowCutoff + highCutoff) : 0.0d;
            double re = 0.0d, im = 0.0d;
            for (int k = 0; k <= order; k++) {
                re += coefficients[k] * Math.Cos(2.0d * Math.PI * f * k);
                im -= coefficients[k] * Math.Sin(2.0d * Math.PI * f * k);
            }
            gain = complex.hypot(re, im);
            for (int k = 0; k <= order; k++) coefficients[k] /= gain;
        }

        private static double LowPassTap(double cutoff, double n) =>
            n == 0.0d ? 2.0d * cutoff : Math.Sin(2.0d * Math.PI * cutoff * n) / (Math.PI * n);

        private void ApplyWindowing() {
            for (int k = 0; k < coefficients.Length; k++) coefficients[k] *= ComputeWindow((double)k / filterSpecs.order);
        }

        public FIRfilter.GetSourceDataDlg GetDataDlg {
            get => getDataDlg;

            set { getDataDlg = value; }
        }

        // calcul the gain of the filter
        public double Gain {
            get => gain;
        }

        // access to coefficients tab

        public double[] Coefficients {
            get => coefficients;
        }

        // return order of filter
        public int Order {
            get => filterSpecs.order;
        }

        // return width of filter
        public int Width {
            get => filterSpecs.order + 1;
        }

        private double ComputeWindow(double x) {
            // x runs from 0 to 1 across the taps
            switch (filterSpecs.windowingMode) {
                case FilterWindowMode.Bartelett: return 1.0d - Math.Abs(2.0d * x - 1.0d);
                case FilterWindowMode.Hann: return 0.5d - 0.5d * Math.Cos(2.0d * Math.PI * x);
                case FilterWindowMode.Hamming: return 0.54d - 0.46d * Math.Cos(2.0d * Math.PI * x);
                case FilterWindowMode.Blackman: return 0.42d - 0.5d * Math.Cos(2.0d * Math.PI * x) + 0.08d * Math.Cos(4.0d * Math.PI * x);
                case FilterWindowMode.Kaiser: {
                    double t = 2.0d * x - 1.0d;
                    return BesselI0(filterSpecs.beta * Math.Sqrt(1.0d - t * t)) / BesselI0(filterSpecs.beta);
                }
                default: return 1.0d;
            }
        }

        // Modified Bessel function of order 0, by its power series
        private static double BesselI0(double x) {
            double sum = 1.0d, term = 1.0d;
            for (int k = 1; k < 50; k++) {
                term *= (x / (2.0d * k)) * (x / (2.0d * k));
                sum += term;
            }
            return sum;
        }

        // filtrage

        private void AddValue(double value) {
            // buffer keeps the last Width samples, oldest first; currentValue is their filtered value
            Array.Copy(buffer, 1, buffer, 0, buffer.Length - 1);
            buffer[buffer.Length - 1] = value;
            currentValue = 0.0d;
            for (int k = 0; k < buffer.Length; k++) currentValue += coefficients[k] * buffer[k];
        }

        public double CalValue(int index) {
            // The taps are centred on index
            int first = index - filterSpecs.order / 2;
            for (int k = 0; k < Width; k++) AddValue(getDataDlg(first + k));
            return currentValue;
        }

        public bool CalValue(int index, FIRfilter.GetParamSourceDataDlg getData, object param1, int param2, out double filteredValue) {
            // The out parameter must be assigned on every path before returning.
            filteredValue = default;
            int first = index - filterSpecs.order / 2;
            for (int k = 0; k < Width; k++) {
                if (!getData(param1, param2, first + k, out double value)) return false;
                AddValue(value);
            }
            filteredValue = currentValue;
            return true;
        }
    }
}
