/*
 * Unit tests that pin the behaviour of the MathLib1 routines to numbers that can be checked by
 * hand: complex arithmetic, vector and matrix helpers, a linear solver, XML persistence of filter
 * specifications, the recursive filter designer and the FIR filter. Each test builds its inputs
 * directly, calls the library and compares the results against derived values, mostly to 12
 * decimal places. The designer tests build FilterSpecs, set extra properties such as Q_factor, and
 * then call MakeFilter before reading coefficients or gains. The FIR tests supply samples through
 * delegates instead of arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Ralralin.MathLib1;
using Xunit;

namespace Tests
{
    public class ComplexTests
    {
        [Fact]
        public void ArithmeticFollowsComplexRules()
        {
            var a = new complex(3, 4);
            var b = new complex(1, -2);
            // (3 + 4i) / (1 − 2i) = (3 + 4i)(1 + 2i) / 5 = (−5 + 10i) / 5 = −1 + 2i.
            var q = a / b;
            Assert.Equal(-1.0, q.Real, 12);
            Assert.Equal(2.0, q.Imaginary, 12);
            // (3 + 4i)(1 − 2i) = 3 − 6i + 4i + 8 = 11 − 2i.
            var p = a * b;
            Assert.Equal(11.0, p.Real, 12);
            Assert.Equal(-2.0, p.Imaginary, 12);
            Assert.Equal(5.0, complex.hypot(3, 4), 12);
            // Squaring 4e300 gives 1.6e601, which is beyond the double range, so this passes only
            // if hypot avoids squaring the raw arguments.
            Assert.Equal(5.0, complex.hypot(3e300, 4e300) / 1e300, 12);
        }

        [Fact]
        public void SqrtOfNegativeRealIsImaginaryAndExpFollowsEuler()
        {
            var r = complex.ComplexSqrt(new complex(-4));
            Assert.Equal(0.0, r.Real, 12);
            Assert.Equal(2.0, r.Imaginary, 12);
            // By Euler's formula, exp(1 + iπ/2) = e(cos π/2 + i sin π/2) = e·i, so the real part
            // vanishes and the imaginary part is e.
            var e = complex.ComplexExp(new complex(1, Math.PI / 2));
            Assert.Equal(0.0, e.Real, 12);
            Assert.Equal(Math.E, e.Imaginary, 12);
        }

        [Fact]
        public void BilinearTransformAndPolynomials()
        {
            // s = -1 maps to (2 - 1) / (2 + 1)
            var z = complex.BilinearTransform(new complex(-1));
            Assert.Equal(1.0 / 3.0, z.Real, 12);
            Assert.Equal(0.0, z.Imaginary, 12);
            // 1 + 2z + 3z^2 at z = i gives -2 + 2i
            var v = complex.EvaluatePolynomial(new[] { new complex(1), new complex(2), new complex(3) }, 2, new complex(0, 1));
            Assert.Equal(-2.0, v.Real, 12);
            Assert.Equal(2.0, v.Imaginary, 12);
            // Numerator 1 + 2z + 3z² at z = i gives −2 + 2i, and the degree-0 denominator is i, so
            // (−2 + 2i) / i = 2 + 2i.
            var ratio = complex.evaluate(new[] { new complex(1), new complex(2), new complex(3) }, 2, new[] { new complex(0, 1) }, 0, new complex(0, 1));
            Assert.Equal(2.0, ratio.Real, 12);
            Assert.Equal(2.0, ratio.Imaginary, 12);
        }
    }

    public class VectUtilitiesTests
    {
        [Fact]
        public void AngleConversions()
        {
            Assert.Equal(Math.PI, VectUtilities.dgtord(180), 12);
            Assert.Equal(90.0, VectUtilities.rdtodg(Math.PI / 2), 12);
            // A right angle is 90 degrees or 100 grades, and π radians is 200 grades.
            Assert.Equal(100.0, VectUtilities.DegreesToGrades(90), 12);
            Assert.Equal(200.0, VectUtilities.RadiansToGrades(Math.PI), 12);
            Assert.Equal(3, VectUtilities.GetNumberDecimalDigits(1.125));
        }

        [Fact]
        public void CrossProductNormDistanceAndCosine()
        {
            var v = new double[3];
            VectUtilities.prd_vec(new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, v);
            Assert.Equal(new double[] { 0, 0, 1 }, v);
            var vn = new float[3];
            // (3, 0, 4) has length 5, so the unit vector is (0.6, 0, 0.8).
            VectUtilities.norme_vec_f(new float[] { 3, 0, 4 }, vn);
            Assert.Equal(0.6f, vn[0], 6);
            Assert.Equal(0.8f, vn[2], 6);
            Assert.Equal(5.0, VectUtilities.CalcDistance3D(new double[] { 1, 1, 1 }, new double[] { 4, 5, 1 }), 12);
            // The dot product is 1 and the lengths are 1 and 2, so the cosine is 1 / 2.
            Assert.Equal(0.5, VectUtilities.cos_ang(new double[] { 1, 0, 0 }, new double[] { 1, Math.Sqrt(3), 0 }), 12);
        }

        [Fact]
        public void RotationByNinetyDegreesMovesXOntoY()
        {
            var m = new double[3, 3];
            VectUtilities.SetRotatMatrix(m, Math.PI / 2, 0, 0);
            var dest = new double[3];
            VectUtilities.TransformVector(m, new double[] { 1, 0, 0 }, dest);
            Assert.Equal(0.0, dest[0], 12);
            Assert.Equal(1.0, dest[1], 12);
            var mi = new int[3, 3];
            VectUtilities.SetIntRotatMatrix(mi, 90, 0, 0);
            // The integer overload is given 90 for the same rotation the double overload gets as
            // π/2. It is checked only to four decimal places.
            VectUtilities.TransformVector(mi, new double[] { 1, 0, 0 }, dest);
            Assert.Equal(1.0, dest[1], 4);
        }

        [Fact]
        public void InverseTimesMatrixIsIdentity()
        {
            // The determinant is 2·11 − 1·4 = 18, so this matrix is invertible.
            var a = new double[,] { { 2, 1, 0 }, { 1, 3, 1 }, { 0, 1, 4 } };
            var inv = new double[3, 3];
            VectUtilities.matinv3(a, inv);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 3; k++) sum += a[i, k] * inv[k, j];
                    // Each entry of a·inv must match the identity matrix, which checks the whole
                    // inverse rather than a few entries.
                    Assert.Equal(i == j ? 1.0 : 0.0, sum, 12);
                }
        }
    }

    public class LinearSystemTests
    {
        [Fact]
        public void SolvesSystemThatNeedsRowSwap()
        {
            // The first pivot is zero: without a row swap the elimination divides by zero
            double[] mat = { 0, 2, 1, 1, 1, 1, 2, 1, 3 };
            double[] x = new double[3];
            new LinearSystem(3).ressystem(mat, new double[] { 7, 6, 13 }, x);
            Assert.Equal(1.0, x[0], 12);
            Assert.Equal(2.0, x[1], 12);
            Assert.Equal(3.0, x[2], 12);
        }

        [Fact]
        public void DeterminantsByCofactors()
        {
            var ls = new LinearSystem(3);
            // Cofactor expansion along the first row: 0·(3 − 1) − 2·(3 − 2) + 1·(1 − 2) = −3.
            Assert.Equal(-3.0, ls.CalculateDeterminant(new double[,] { { 0, 2, 1 }, { 1, 1, 1 }, { 2, 1, 3 } }), 12);
            // The instance built for 3 unknowns is also given a 4×4 matrix here.
            Assert.Equal(72.0, ls.CalculateDeterminant(new double[,] { { 1, 2, 3, 4 }, { 5, 6, 7, 8 }, { 2, 6, 4, 8 }, { 3, 1, 1, 2 } }), 9);
        }
    }

    public class FilterSpecsTests
    {
        static FilterSpecs RoundTrip(string xml)
        {
            var specs = new FilterSpecs();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // LoadFrom is called with the reader on the root element, not on the XML
                // declaration or leading whitespace.
                reader.MoveToContent();
                specs.LoadFrom(reader);
            }
            return specs;
        }

        [Fact]
        public void XmlRoundTripKeepsEveryField()
        {
            // The fractional values check that decimals survive the text round trip exactly.
            var specs = new FilterSpecs(MkFilterType.kChebyshev, MkFilterMode.kBandStop, FilterWindowMode.Kaiser, 7, 120.5, 300.25, 4.5, 1500);
            specs.chebrip = -2.5;
            specs.extraZero = 0.125;
            specs.UseMatchedZTransform = true;
            var sw = new StringWriter();
            // Disposing the writer flushes it. Reading sw before that could give incomplete XML.
            using (var writer = XmlWriter.Create(sw)) specs.PutTo(writer);
            // Assert.Equal compares through Equals, so this passes only if FilterSpecs compares by
            // field values rather than by reference.
            Assert.Equal(specs, RoundTrip(sw.ToString()));
        }

        [Fact]
        public void UnknownEnumNameReadsAsDefaultAndUnknownChildIsSkipped()
        {
            // The order value after the nested extra element is still read, which shows that
            // skipping an unknown child consumes its whole subtree.
            var specs = RoundTrip("<Filter><filterType>Elliptic</filterType><extra><a>1</a></extra><order>3</order></Filter>");
            Assert.Equal(MkFilterType.kNoFilter, specs.filterType);
            Assert.Equal(3, specs.order);
        }
    }

    public class CMkFilterTests
    {
        [Fact]
        public void ButterworthLowPassGivesBilinearCoefficients()
        {
            var f = new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 2, 100, sampleRate: 1000));
            Assert.True(f.MakeFilter());
            Assert.True(f.FilterPrepared);
            Assert.Equal(2, f.NumberOfPoles);
            // The zeros of the low-pass lie at z = −1, giving (1 + z⁻¹)² = 1, 2, 1.
            Assert.Equal(new double[] { 1, 2, 1 }, f.X_Coeffs);
            // This matches the coefficient sums at z = 1: (1 + 2 + 1) / (1 − 1.14298 + 0.41280) ≈
            // 4 / 0.26982 ≈ 14.82.
            Assert.Equal(14.8246, f.GainAtDC, 3);
            // The pole pair lies near 0.5715 ± 0.2936i, so Y_Coeffs[0] = −|p|² ≈ −0.4128 and
            // Y_Coeffs[1] = 2·Re p ≈ 1.1430.
            Assert.Equal(-0.41280, f.Y_Coeffs[0], 4);
            Assert.Equal(1.14298, f.Y_Coeffs[1], 4);
            // For a low-pass the reported passband gain is the DC gain.
            Assert.Equal(f.GainAtDC, f.Gain);
        }

        [Fact]
        public void ChebyshevHighPassAndBesselBandStopGainsMatchTheirPassBand()
        {
            var cheb = new CMkFilter(new FilterSpecs(MkFilterType.kChebyshev, MkFilterMode.kHighPass, 3, 200, sampleRate: 1000, chebrip: -1));
            Assert.True(cheb.MakeFilter());
            Assert.Equal(cheb.GainAtHF, cheb.Gain);
            // A high-pass blocks DC, so the DC gain is negligible next to the passband gain.
            Assert.True(cheb.GainAtDC < 1e-6 * cheb.Gain);
            var bessel = new CMkFilter(new FilterSpecs(MkFilterType.kBesselFlag, MkFilterMode.kBandStop, 3, 100, 200, 1000));
            Assert.True(bessel.MakeFilter());
            // A band-stop doubles the pole count, so order 3 gives 6 poles.
            Assert.Equal(6, bessel.GetNbPoles());
            // A band-stop has two passbands, and Gain is checked against the geometric mean of the
            // DC and high-frequency gains.
            Assert.Equal(Math.Sqrt(bessel.GainAtDC * bessel.GainAtHF), bessel.Gain, 9);
            Assert.True(bessel.GainAtCenter < 0.5 * bessel.Gain);
        }

        [Fact]
        public void BandPassPeaksBetweenItsCorners()
        {
            var f = new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kBandPass, 2, 100, 200, 1000));
            Assert.True(f.MakeFilter());
            Assert.Equal(4, f.NumberOfPoles);
            Assert.True(f.GainAtDC < 1e-6 * f.Gain && f.GainAtHF < 1e-6 * f.Gain);
            var x = new double[5];
            var y = new double[5];
            f.GetCoeffsTables(x, y);
            // (1 − z⁻²)² = 1 − 2z⁻² + z⁻⁴ puts double zeros at z = 1 and z = −1, which is why both
            // the DC and high-frequency gains vanish. The tables are sized as poles + 1 = 5.
            Assert.Equal(new double[] { 1, 0, -2, 0, 1 }, x);
        }

        [Fact]
        public void ResonatorHasZeroPhaseAtItsCentre()
        {
            var f = new CMkFilter(new FilterSpecs(MkFilterType.Resonator, MkFilterMode.kBandPass, 2, 100, sampleRate: 1000));
            // Q_factor is set before MakeFilter so that the design uses it.
            f.Q_factor = 10;
            Assert.True(f.MakeFilter());
            Assert.Equal(0.0, f.PhaseAtCenter, 5);
            Assert.True(f.GainAtCenter > 10 * f.GainAtDC);
        }

        [Fact]
        public void BandStopResonatorHasItsZerosAtTheCentre()
        {
            var stop = new CMkFilter(new FilterSpecs(MkFilterType.Resonator, MkFilterMode.kBandStop, 2, 50, sampleRate: 1000));
            var pass = new CMkFilter(new FilterSpecs(MkFilterType.Resonator, MkFilterMode.kBandPass, 2, 50, sampleRate: 1000));
            stop.Q_factor = pass.Q_factor = 10;
            Assert.True(stop.MakeFilter() && pass.MakeFilter());
            // The centre angle is 2π·50/1000 = 0.1π, and 2cos(0.1π) ≈ 1.9021130. The values are
            // rounded because sequence equality is exact.
            Assert.Equal(new[] { 1.0, -1.9021130, 1.0 }, stop.X_Coeffs.Select(x => Math.Round(x, 7)));
            // The band-stop resonator shares its poles with the band-pass one and differs only in
            // its zeros.
            Assert.Equal(pass.Y_Coeffs, stop.Y_Coeffs);
            Assert.Equal(0.0, stop.GainAtCenter, 9);
            Assert.Equal(Math.Sqrt(stop.GainAtDC * stop.GainAtHF), stop.Gain, 9);
        }

        [Fact]
        public void InvalidSpecsAreRefused()
        {
            // 600 Hz is above the 500 Hz Nyquist limit of a 1000 Hz sample rate.
            Assert.False(new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 2, 600, sampleRate: 1000)).MakeFilter());
            // The lower band corner exceeds the upper one.
            Assert.False(new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kBandPass, 2, 200, 100, 1000)).MakeFilter());
            Assert.False(new CMkFilter(new FilterSpecs(MkFilterType.kButterworth, MkFilterMode.kLowPass, 11, 100, sampleRate: 1000)).MakeFilter());
            // CMkFilter refuses an FIR design, which is handled by FIRfilter.
            Assert.False(new CMkFilter(new FilterSpecs(MkFilterType.FIR, MkFilterMode.kLowPass, 2, 100, sampleRate: 1000)).MakeFilter());
        }
    }

    public class FIRfilterTests
    {
        static FIRfilter LowPass() => new FIRfilter(new FilterSpecs(MkFilterType.FIR, MkFilterMode.kLowPass, FilterWindowMode.Hamming, 30, 50, sampleRate: 1000));

        [Fact]
        public void HammingLowPassIsSymmetricWithUnitSum()
        {
            var c = LowPass().Coefficients;
            // Order 30 gives 31 taps.
            Assert.Equal(31, c.Length);
            // Symmetric taps give a linear-phase filter.
            for (int k = 0; k < c.Length; k++) Assert.Equal(c[k], c[c.Length - 1 - k], 12);
            double sum = 0;
            foreach (var v in c) sum += v;
            // Taps summing to 1 give unit gain at DC, so a constant input is passed unchanged.
            Assert.Equal(1.0, sum, 12);
        }

        [Fact]
        public void ConstantPassesAndFastSineIsAttenuated()
        {
            var f = LowPass();
            f.GetDataDlg = i => 2.5;
            Assert.Equal(2.5, f.CalValue(100), 12);
            // 300 Hz is far above the 50 Hz cutoff.
            f.GetDataDlg = i => Math.Sin(2 * Math.PI * 300 * i / 1000.0);
            Assert.True(Math.Abs(f.CalValue(100)) < 0.01);
        }

        [Fact]
        public void ParamFormRefusesMissingSample()
        {
            var f = LowPass();
            FIRfilter.GetParamSourceDataDlg get = (object p1, int p2, int index, out double value) =>
            {
                // Every sample reads as the constant p2, and index p1 and above count as missing.
                value = p2;
                return index < (int)p1;
            };
            // With unit-sum taps, a constant input of 3 comes out as 3.
            Assert.True(f.CalValue(50, get, 100, 3, out double ok));
            Assert.Equal(3.0, ok, 12);
            // From sample 90 the filter's window reaches indices at or above 100, which the
            // delegate refuses, so the call reports failure.
            Assert.False(f.CalValue(90, get, 100, 3, out _));
        }
    }
}
