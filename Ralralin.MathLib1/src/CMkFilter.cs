/*
 * Designs a recursive (IIR) filter from a FilterSpecs value. It keeps the recurrence coefficients
 * and the gain and phase at DC, at the band centre and at half the sample rate. MakeFilter runs
 * the chain in a fixed order: reset, checks, prototype poles in the s-plane, then low-pass scaling
 * or the high-pass or band transforms. It then maps the poles to the z-plane by the bilinear or
 * matched transform, expands them into polynomials, and measures and normalises. A Resonator skips
 * the s-plane and tunes one z-plane pole pair directly, and each step reads the instance fields
 * the step before it filled.
 */
using System;

namespace Ralralin.MathLib1 {
    public class CMkFilter {
        /// <summary>
        /// Order limit for the pole-based designs; band-pass and band-stop double the pole count,
        /// so 10 poles become 20, which is MAXPOLES.
        /// </summary>
        public const int MAXORDER = 10;
        /// <summary>
        /// Capacity of the pole and zero arrays and the highest degree the expanded polynomials can
        /// reach.
        /// </summary>
        public const int MAXPOLES = 20;
        /// <summary>
        /// Shared tolerance: the largest imaginary part allowed in an expanded coefficient, the
        /// phase tangent at which the resonator search stops, and, squared to 1e-12, the root
        /// finder's convergence step.
        /// </summary>
        public const double EPS = 1.0E-6;
        private static FilterSpecs defaultSpecs;
        /// <summary>
        /// Tells whether defaultSpecs was set, since a struct field has no null to test.
        /// </summary>
        private static bool defaultSpecsSet;
        private FilterSpecs specs;
        private bool prepared;
        /// <summary>
        /// Corner frequencies as fractions of the sample rate, e.g. 100 Hz at 2000 Hz gives 0.05;
        /// rawAlpha2 equals rawAlpha1 outside non-resonator band designs.
        /// </summary>
        private double rawAlpha1;
        private double rawAlpha2;
        /// <summary>
        /// Complex responses at z = 1, at the centre angle and at z = -1, taken from the expanded
        /// polynomials before ComputeCoefficients rescales the tables.
        /// </summary>
        private complex dcGain;
        private complex fcGain;
        private complex hfGain;
        /// <summary>
        /// Corners prewarped by tan(pi alpha) / pi for the bilinear transform, or left raw for the
        /// matched one.
        /// </summary>
        private double warpedAlpha1;
        private double warpedAlpha2;
        /// <summary>
        /// Copy of the z-plane pole count, set when MakeFilter reaches its end.
        /// </summary>
        private uint poleCount;
        /// <summary>
        /// sPlane collects prototype and transformed poles; zPlane holds their images and is what
        /// the polynomials are built from.
        /// </summary>
        private PoleZeroRep sPlane;
        private PoleZeroRep zPlane;
        /// <summary>
        /// Recurrence tables indexed by power of z: xCoeffs with numzeros + 1 entries, yCoeffs with
        /// numpoles + 1.
        /// </summary>
        private double[] xCoeffs;
        private double[] yCoeffs;
        /// <summary>
        /// Read only by the resonator branch of ConvertToZPlane and not cleared by ResetTables, so
        /// it must be set through Q_factor before MakeFilter and carries over between designs.
        /// </summary>
        private double qFactor;
        private double centerGainValue;
        private double centerPhaseValue;
        private double dcGainValue;
        private double dcPhaseValue;
        private double hfGainValue;
        private double hfPhaseValue;
        /// <summary>
        /// Poles for orders 1 to 10 in a row, (order + 1) / 2 entries per order: a real pole for
        /// odd orders, then one entry per conjugate pair.
        /// </summary>
        private static complex[] besselPoles;

        // Constructor

        public CMkFilter(FilterSpecs aFilterSpecs) {
            // FilterSpecs is a struct, so this keeps a copy; later changes to the caller's
            // variable do not reach this filter.
            specs = aFilterSpecs;
            ResetTables();
        }

        public static FilterSpecs GetDefaultFilter() {
            // Until SetDefaultFilter is called, a second-order Butterworth low-pass at 100 Hz with
            // the constructor's other defaults: corner2 500, sample rate 2000, ripple -10 dB.
            if (!defaultSpecsSet) return new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 2, 100.0d);
            return defaultSpecs;
        }

        public static void SetDefaultFilter(FilterSpecs aFilterSpecs) {
            defaultSpecs = aFilterSpecs;
            defaultSpecsSet = true;
        }

        // retourne le résultat du calcul

        public bool MakeFilter() {
            // Clears the previous design first: a failed call leaves prepared false, and the pole
            // counts restart at zero because ChoosePole only appends.
            ResetTables();
            bool band = specs.passMode == MkFilterMode.kBandPass || specs.passMode == MkFilterMode.kBandStop;
            // FIR specs are not designed here; FIRfilter builds its taps from the same
            // FilterSpecs.
            if (specs.filterType == MkFilterType.kNoFilter || specs.filterType == MkFilterType.FIR) {
                ReportError("not an IIR filter type: " + specs.filterType);
                return false;
            }
            // A resonator is a single pole pair, so its order is not checked.
            if (specs.filterType != MkFilterType.Resonator && (specs.order < 1 || specs.order > MAXORDER)) {
                ReportError("order must be in 1.." + MAXORDER);
                return false;
            }
            // Each corner must lie strictly between 0 and sampleRate / 2; corner2 is checked, and
            // must exceed corner1, only for a non-resonator band design.
            if (!IsValidFrequency(specs.corner1) || (band && specs.filterType != MkFilterType.Resonator
                    && (!IsValidFrequency(specs.corner2) || specs.corner2 <= specs.corner1))) {
                ReportError("corner frequencies must lie between 0 and sampleRate/2, corner2 above corner1");
                return false;
            }
            rawAlpha1 = specs.corner1 / specs.sampleRate;
            // For a low-pass, high-pass or resonator both alphas match, which puts the centre
            // measurement of ComputeCoefficients at corner1.
            rawAlpha2 = (band && specs.filterType != MkFilterType.Resonator) ? specs.corner2 / specs.sampleRate : rawAlpha1;
            if (specs.filterType != MkFilterType.Resonator) {
                if (!ComputeSPlane()) return false;
                NormalizeFilter();
            }
            // The steps short-circuit, so the first failure stops the chain and prepared stays
            // false.
            if (!ConvertToZPlane() || !ExpandPolynomials() || !ComputeCoefficients()) return false;
            poleCount = (uint)zPlane.numpoles;
            prepared = true;
            return true;
        }

        private void ReportError(string message) {
            // Errors go to standard error only; callers see just the false return.
            System.Console.Error.WriteLine("CMkFilter: " + message);
        }

        // Public functions for the user interface

        // True when a filter has been prepared
        public bool FilterPrepared {
            get => prepared;
        }

        // check if filter is ok

        public bool IsFilterPrepared() => prepared;

        // determine Gain of response
        public double Gain {
            get {
                // The gain in the pass band: at DC, at Fs/2, at the centre, or their geometric mean for a band-stop
                if (specs.passMode == MkFilterMode.kBandStop) return Math.Sqrt(dcGainValue * hfGainValue);
                // A resonator band-stop is already caught by the band-stop test above, so only its
                // band-pass form reports the centre gain.
                if (specs.filterType == MkFilterType.Resonator || specs.passMode == MkFilterMode.kBandPass) return centerGainValue;
                if (specs.passMode == MkFilterMode.kHighPass) return hfGainValue;
                return dcGainValue;
            }
        }

        // calcul le gain au centre de la bande passante
        public double GainAtCenter {
            get => centerGainValue;
        }

        public double PhaseAtCenter {
            get => centerPhaseValue;
        }

        // calcul le gain en continu
        public double GainAtDC {
            get => dcGainValue;
        }
        public double PhaseAtDC {
            get => dcPhaseValue;
        }

        // calcul le gain en haute fréquence  Fs/2
        public double GainAtHF {
            get => hfGainValue;
        }

        public double PhaseAtHF {
            get => hfPhaseValue;
        }

        // returns the nuber of active poles in the filter
        public int NumberOfPoles {
            get => (int)poleCount;
        }

        public int GetNbPoles() => (int)poleCount;

        // returns the gain at the center of the filter
        public double GetCenterGain() => centerGainValue;

        // get a copy of the filter tables X and Y
        public double[] X_Coeffs {
            // Copies, so callers cannot alter the tables; they are empty until a design has been
            // expanded.
            get => (double[])xCoeffs?.Clone();
        }
        public double[] Y_Coeffs {
            get => (double[])yCoeffs?.Clone();
        }

        /// <summary>
        /// Each destination must have room for the whole table, or CopyTo throws ArgumentException.
        /// </summary>
        public void GetCoeffsTables(double[] x_coeffs, double[] y_coeffs) {
            xCoeffs.CopyTo(x_coeffs, 0);
            yCoeffs.CopyTo(y_coeffs, 0);
        }

        public double Q_factor {
            get => qFactor;

            // Takes effect only for a resonator, at the next MakeFilter.
            set { qFactor = value; }
        }

        private bool ComputeSPlane() {
            int order = specs.order;
            if (specs.filterType == MkFilterType.kBesselFlag) {
                // besselPoles holds, order after order, the poles of positive or zero imaginary part
                int p = (order * order) / 4;
                if ((order & 1) != 0) ChoosePole(besselPoles[p++]);
                for (int i = 0; i < order / 2; i++) {
                    ChoosePole(besselPoles[p]);
                    ChoosePole(complex.cconj(besselPoles[p]));
                    p++;
                }
                return true;
            }
            // Butterworth poles, on the unit circle; Chebyshev squeezes them onto an ellipse
            for (int i = 0; i < 2 * order; i++) {
                // Angles step by pi / order around the whole circle: order 2 gives 45, 135, 225
                // and 315 degrees and ChoosePole keeps 135 and 225; order 3 gives multiples of 60
                // degrees and keeps 120, 180 and 240, so order poles survive.
                double theta = ((order & 1) != 0) ? (i * Math.PI) / order : ((i + 0.5d) * Math.PI) / order;
                ChoosePole(complex.ExpImaginary(theta));
            }
            if (specs.filterType == MkFilterType.kChebyshev) {
                if (specs.chebrip >= 0.0d) {
                    ReportError("Chebyshev ripple must be negative (dB)");
                    return false;
                }
                // With the default ripple of -10 dB, rip = 10, eps = 3 and y = asinh(1/3) / order;
                // sinh(y) shrinks the real parts and cosh(y) stretches the imaginary parts.
                double rip = Math.Pow(10.0d, -specs.chebrip / 10.0d);
                double eps = Math.Sqrt(rip - 1.0d);
                double y = complex.asinh(1.0d / eps) / order;
                for (int i = 0; i < sPlane.numpoles; i++) {
                    sPlane.poles[i].Real *= Math.Sinh(y);
                    sPlane.poles[i].Imaginary *= Math.Cosh(y);
                }
            }
            return true;
        }

        private void ChoosePole(complex pole) {
            // Only the poles of the left half-plane make a stable filter
            if (pole.Real < 0.0d) sPlane.poles[sPlane.numpoles++] = pole;
        }

        private void NormalizeFilter() {
            // Prewarp for the bilinear transform; the matched z-transform takes the raw frequencies
            warpedAlpha1 = specs.UseMatchedZTransform ? rawAlpha1 : Math.Tan(Math.PI * rawAlpha1) / Math.PI;
            warpedAlpha2 = specs.UseMatchedZTransform ? rawAlpha2 : Math.Tan(Math.PI * rawAlpha2) / Math.PI;
            // Angular corners in radians per sample; for 100 Hz at 2000 Hz, tan(0.05 pi) / pi is
            // about 0.0504 and w1 about 0.317.
            double w1 = 2.0d * Math.PI * warpedAlpha1;
            double w2 = 2.0d * Math.PI * warpedAlpha2;
            int n = sPlane.numpoles;
            switch (specs.passMode) {
                case MkFilterMode.kLowPass:
                    // Scaling by w1 moves the unit-cutoff prototype to the corner; its zeros all
                    // lie at infinity, so none are stored.
                    for (int i = 0; i < n; i++) sPlane.poles[i] = sPlane.poles[i] * w1;
                    sPlane.numzeros = 0;
                    break;
                case MkFilterMode.kHighPass:
                    for (int i = 0; i < n; i++) {
                        // s -> w1 / s turns the low-pass into a high-pass and gives one zero at s
                        // = 0 per pole.
                        sPlane.poles[i] = new complex(w1) / sPlane.poles[i];
                        sPlane.zeros[i] = complex.czero;
                    }
                    sPlane.numzeros = n;
                    break;
                case MkFilterMode.kBandPass:
                case MkFilterMode.kBandStop: {
                    // The centre is the geometric mean of the warped corners and bw their
                    // difference.
                    double w0 = Math.Sqrt(w1 * w2), bw = w2 - w1;
                    for (int i = 0; i < n; i++) {
                        complex hba = specs.passMode == MkFilterMode.kBandPass
                            ? sPlane.poles[i] * (0.5d * bw) : new complex(0.5d * bw) / sPlane.poles[i];
                        // Each prototype pole p becomes the two roots of s^2 - p bw s + w0^2 for a
                        // band-pass, or of the same with bw / p in place of p bw for a band-stop:
                        // hba (1 +- sqrt(1 - (w0 / hba)^2)), stored at i and n + i.
                        complex temp = complex.ComplexSqrt(complex.cone - complex.ComplexSquare(new complex(w0) / hba));
                        sPlane.poles[i] = hba * (complex.cone + temp);
                        sPlane.poles[n + i] = hba * (complex.cone - temp);
                    }
                    for (int i = 0; i < n; i++) {
                        if (specs.passMode == MkFilterMode.kBandPass) {
                            sPlane.zeros[i] = complex.czero;
                        } else {
                            // A band-stop puts a conjugate zero pair at plus and minus j w0 for
                            // each prototype pole, giving 2n zeros against the band-pass's n zeros
                            // at the origin.
                            sPlane.zeros[2 * i] = new complex(0.0d, w0);
                            sPlane.zeros[2 * i + 1] = new complex(0.0d, -w0);
                        }
                    }
                    // The doubled counts stay within MAXPOLES because order is at most MAXORDER.
                    sPlane.numpoles = 2 * n;
                    sPlane.numzeros = specs.passMode == MkFilterMode.kBandPass ? n : 2 * n;
                    break;
                }
            }
        }

        private void ComputeZBilinear() {
            zPlane.numpoles = sPlane.numpoles;
            zPlane.numzeros = sPlane.numzeros;
            // s = 0 goes to z = 1 and s = -0.3 to 1.7 / 2.3, about 0.739, so left-half-plane poles
            // land inside the unit circle.
            for (int i = 0; i < zPlane.numpoles; i++) zPlane.poles[i] = complex.BilinearTransform(sPlane.poles[i]);
            for (int i = 0; i < zPlane.numzeros; i++) zPlane.zeros[i] = complex.BilinearTransform(sPlane.zeros[i]);
            // The zeros at infinity of the s-plane land on z = -1
            while (zPlane.numzeros < zPlane.numpoles) zPlane.zeros[zPlane.numzeros++] = complex.cmone;
        }

        private void ComputeZMatched() {
            zPlane.numpoles = sPlane.numpoles;
            zPlane.numzeros = sPlane.numzeros;
            // z = exp(s) for each pole and zero; zeros at infinity are not added, so the numerator
            // can have lower degree than the denominator.
            for (int i = 0; i < zPlane.numpoles; i++) zPlane.poles[i] = complex.ComplexExp(sPlane.poles[i]);
            for (int i = 0; i < zPlane.numzeros; i++) zPlane.zeros[i] = complex.ComplexExp(sPlane.zeros[i]);
        }

        private bool ConvertToZPlane() {
            if (specs.filterType != MkFilterType.Resonator) {
                if (specs.UseMatchedZTransform) ComputeZMatched(); else ComputeZBilinear();
                return true;
            }
            // Resonator: a pole pair of radius exp(-theta / 2Q) whose angle is tuned by bisection until the
            // phase of the band-pass (zeros at DC and Fs/2) at the centre frequency is zero; the band-pass
            // keeps those zeros, the band-stop puts them on the unit circle at the centre frequency
            double theta = 2.0d * Math.PI * rawAlpha1;
            // For corner1 100 Hz at 2000 Hz, theta is 0.1 pi, about 0.314 rad.
            bool stop = specs.passMode == MkFilterMode.kBandStop;
            zPlane.numzeros = 2;
            zPlane.zeros[0] = stop ? complex.ExpImaginary(theta) : complex.cone;
            zPlane.zeros[1] = stop ? complex.ExpImaginary(-theta) : complex.cmone;
            zPlane.numpoles = 2;
            // With that theta and Q = 10, radius = exp(-0.0157), about 0.984; a larger Q puts the
            // poles closer to the unit circle.
            double radius = Math.Exp(-theta / (2.0d * qFactor));
            complex[] top = new complex[3], bot = new complex[3], roots = new complex[2];
            top[0] = complex.cone;
            // top becomes (z - 1)(z + 1) = z^2 - 1, that is [-1, 0, 1], and serves the phase test
            // whatever the mode.
            MultiplyIn(complex.cone, 0, top);
            MultiplyIn(complex.cmone, 1, top);
            // The search starts at the centre angle and bisects the bracket 0 to pi.
            double thm = theta, th1 = 0.0d, th2 = Math.PI;
            for (int i = 0; i < 50; i++) {
                // Poles: the roots of z^2 - 2 r cos(thm) z + r^2
                bot[0] = new complex(radius * radius);
                bot[1] = new complex(-2.0d * radius * Math.Cos(thm));
                bot[2] = complex.cone;
                // The roots go into zPlane at once, so the last pair tried stays in place when the
                // loop ends.
                if (!FindRoots(bot, 2, roots)) return false;
                zPlane.poles[0] = roots[0];
                zPlane.poles[1] = roots[1];
                complex g = complex.evaluate(top, 2, bot, 2, complex.ExpImaginary(theta));
                // phi is the tangent of the phase, zero when the phase is 0 or pi.
                double phi = g.Imaginary / g.Real;
                if (Math.Abs(phi) < EPS) return true;
                // A positive phase lowers the upper bound, otherwise the lower bound rises; the
                // bracket halves each pass, so 50 passes narrow it to pi / 2^50.
                if (phi > 0.0d) th2 = thm; else th1 = thm;
                thm = 0.5d * (th1 + th2);
            }
            ReportError("resonator design failed to converge");
            return true;
        }

        private bool ExpandPolynomials() {
            // Expands the products of (z - zero) and (z - pole) into xCoeffs and yCoeffs, still unnormalised
            complex[] top = new complex[MAXPOLES + 1], bot = new complex[MAXPOLES + 1];
            top[0] = complex.cone;
            bot[0] = complex.cone;
            // MultiplyIn receives the current degree i, so after k factors each array holds a
            // monic polynomial of degree k.
            for (int i = 0; i < zPlane.numzeros; i++) MultiplyIn(zPlane.zeros[i], i, top);
            for (int i = 0; i < zPlane.numpoles; i++) MultiplyIn(zPlane.poles[i], i, bot);
            xCoeffs = new double[zPlane.numzeros + 1];
            yCoeffs = new double[zPlane.numpoles + 1];
            for (int i = 0; i <= zPlane.numzeros; i++) {
                // Conjugate pairs make the imaginary parts cancel; more than EPS left means a pole
                // or zero lacks its conjugate.
                if (Math.Abs(top[i].Imaginary) > EPS) { ReportError("complex coefficient in the numerator"); return false; }
                xCoeffs[i] = top[i].Real;
            }
            for (int i = 0; i <= zPlane.numpoles; i++) {
                if (Math.Abs(bot[i].Imaginary) > EPS) { ReportError("complex coefficient in the denominator"); return false; }
                yCoeffs[i] = bot[i].Real;
            }
            return true;
        }

        private bool ComputeCoefficients() {
            // Evaluating at 1 and at -1 gives the responses at DC and at half the sample rate.
            int nz = zPlane.numzeros, np = zPlane.numpoles;
            complex[] top = new complex[nz + 1], bot = new complex[np + 1];
            for (int i = 0; i <= nz; i++) top[i] = new complex(xCoeffs[i]);
            for (int i = 0; i <= np; i++) bot[i] = new complex(yCoeffs[i]);
            dcGain = complex.evaluate(top, nz, bot, np, complex.cone);
            // The centre point sits at angle pi (alpha1 + alpha2), the arithmetic mean of the raw
            // corners; for a low-pass at 0.05 it is 0.1 pi, the corner itself.
            fcGain = complex.evaluate(top, nz, bot, np, complex.ExpImaginary(Math.PI * (rawAlpha1 + rawAlpha2)));
            hfGain = complex.evaluate(top, nz, bot, np, complex.cmone);
            dcGainValue = complex.hypot(dcGain.Real, dcGain.Imaginary);
            dcPhaseValue = Math.Atan2(dcGain.Imaginary, dcGain.Real);
            centerGainValue = complex.hypot(fcGain.Real, fcGain.Imaginary);
            centerPhaseValue = Math.Atan2(fcGain.Imaginary, fcGain.Real);
            hfGainValue = complex.hypot(hfGain.Real, hfGain.Imaginary);
            hfPhaseValue = Math.Atan2(hfGain.Imaginary, hfGain.Real);
            // y[n] = sum x_i x[n-N+i] / Gain + sum y_i y[n-N+i]
            double lead = yCoeffs[np];
            // The products built by MultiplyIn are monic, so lead is 1 and this division leaves
            // the values as they are; the gains above are unaffected.
            for (int i = 0; i <= nz; i++) xCoeffs[i] /= lead;
            // Negation gives the feedback terms their sign in the recurrence, and yCoeffs[np] ends
            // as -1.
            for (int i = 0; i <= np; i++) yCoeffs[i] = -yCoeffs[i] / lead;
            return true;
        }

        private bool FindRoots(complex[] coefficients, int order, complex[] roots) {
            // Durand-Kerner iteration on the polynomial coefficients[0..order] (coefficients[i] goes with z^i)
            complex lead = coefficients[order];
            // Starting guesses are successive powers of 0.4 + 0.9i: 1, then 0.4 + 0.9i, and so on.
            complex seed = new complex(0.4d, 0.9d), p = complex.cone;
            for (int i = 0; i < order; i++) { roots[i] = p; p = p * seed; }
            for (int iter = 0; iter < 500; iter++) {
                double change = 0.0d;
                for (int i = 0; i < order; i++) {
                    complex den = lead;
                    // The leading coefficient times the differences to the other current roots, as
                    // the Durand-Kerner step needs; roots updated in place are used at once for
                    // later indices.
                    for (int j = 0; j < order; j++) if (j != i) den = den * (roots[i] - roots[j]);
                    complex step = complex.EvaluatePolynomial(coefficients, order, roots[i]) / den;
                    roots[i] = roots[i] - step;
                    change = Math.Max(change, complex.hypot(step.Real, step.Imaginary));
                }
                // Stops when no root moved more than EPS^2; after 500 sweeps without that, the
                // caller gets false.
                if (change < EPS * EPS) return true;
            }
            return false;
        }

        private void MultiplyIn(complex root, int count, complex[] coefficients) {
            // Multiplies the polynomial of degree count by (z - root)
            complex nw = -root;
            // The array needs count + 2 entries; [1] with root r and count 0 becomes [-r, 1], the
            // coefficients of z - r.
            coefficients[count + 1] = coefficients[count];
            for (int i = count; i >= 1; i--) coefficients[i] = nw * coefficients[i] + coefficients[i - 1];
            coefficients[0] = nw * coefficients[0];
        }

        private void ResetTables() {
            prepared = false;
            poleCount = 0;
            // Fresh arrays sized MAXPOLES with zero counts for both planes.
            sPlane = new PoleZeroRep(MAXPOLES);
            zPlane = new PoleZeroRep(MAXPOLES);
            xCoeffs = new double[0];
            yCoeffs = new double[0];
        }

        /// <summary>
        /// NaN fails both comparisons and is rejected.
        /// </summary>
        private bool IsValidFrequency(double frequency) => frequency > 0.0d && frequency < specs.sampleRate / 2.0d;


        // static ctor

        static CMkFilter() {
            defaultSpecsSet = false;
            // 30 entries, the sum of (order + 1) / 2 over orders 1 to 10; ComputeSPlane uses each
            // stored complex pole together with its conjugate.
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
