// Stand-in for the physical property package that the host program handed to TankModel.
// A Peng-Robinson equation of state over the compounds that the caller gives (interaction parameters
// zero), with ideal-gas heat capacities and simple corresponding-states viscosity and conductivity.
// SI units on a kmol basis throughout.
using System;
using System.Linq;
using AspenTech.Hydraulics.PropertyUtilities;

namespace PengRobinson
{
    public class Compound
    {
        /// <param name="idealGasCp">Ideal-gas Cp in J/kmol/K as c0 + c1 T + c2 T^2 + ...</param>
        public Compound(string name, double molecularWeight, double criticalTemperature, double criticalPressure,
            double acentricFactor, params double[] idealGasCp)
        {
            Name = name;
            MolecularWeight = molecularWeight;
            CriticalTemperature = criticalTemperature;
            CriticalPressure = criticalPressure;
            AcentricFactor = acentricFactor;
            IdealGasCpCoefficients = idealGasCp;
        }

        public string Name { get; }
        public double MolecularWeight { get; }          // kg/kmol
        public double CriticalTemperature { get; }      // K
        public double CriticalPressure { get; }         // Pa
        public double AcentricFactor { get; }
        public double[] IdealGasCpCoefficients { get; }
    }

    public class PengRobinsonPackage : IPhysicalPropertyPackage
    {
        private const double R = 8314.462618;       // J/kmol/K
        private static readonly double Sqrt2 = Math.Sqrt(2.0);
        private readonly Compound[] compounds;

        public PengRobinsonPackage(params Compound[] compounds)
        {
            this.compounds = compounds;
        }

        public void FlashStream(IFlowStream myStream, FlashType flashType, double pressure, double temperature)
        {
            IPhase overall = myStream.GetPhaseByID(0);
            overall.Pressure.Value = pressure;
            overall.Temperature.Value = temperature;
            overall.PhaseType = PhaseType.OverallPhase;
            double[] z = Fractions(overall);

            double beta = Split(z, pressure, temperature, out double[] x, out double[] y);
            Phase[] phases;
            double[] moles;
            if (beta > 0 && beta < 1)
            {
                phases = new[] { MakePhase(y, PhaseType.VapourPhase, pressure, temperature),
                                 MakePhase(x, PhaseType.LiquidPhase, pressure, temperature) };
                moles = new[] { beta, 1 - beta };
            }
            else
            {
                Eos eos = new Eos(compounds, z, temperature, pressure);
                double[] roots = eos.Roots();
                double root = eos.StableRoot();
                bool vapour = roots.Length > 1 ? root == roots.Max() : root * R * temperature / pressure > 1.75 * eos.b;
                phases = new[] { MakePhase(z, vapour ? PhaseType.VapourPhase : PhaseType.LiquidPhase, pressure, temperature) };
                moles = new[] { 1.0 };
                beta = vapour ? 1 : 0;
            }

            double totalMass = 0, totalVolume = 0;
            for (int i = 0; i < phases.Length; i++)
            {
                totalMass += moles[i] * phases[i].MolecularWeight.Value;
                totalVolume += moles[i] * phases[i].MolecularWeight.Value / phases[i].Density.Value;
            }
            overall.MolecularWeight.Value = totalMass;
            overall.Density.Value = totalMass / totalVolume;
            overall.MolarVapourFraction.Value = beta;
            overall.MassFraction.Value = 1;
            overall.Cp.Value = 0;
            overall.Viscosity.Value = overall.Conductivity.Value = 0;

            myStream.NumberOfPhases = phases.Length;
            for (int i = 0; i < phases.Length; i++)
            {
                double w = moles[i] * phases[i].MolecularWeight.Value / totalMass;
                phases[i].MassFraction.Value = w;
                overall.Cp.Value += w * phases[i].Cp.Value;
                overall.Viscosity.Value += w * phases[i].Viscosity.Value;
                overall.Conductivity.Value += w * phases[i].Conductivity.Value;
                myStream.SetPhaseByID(i + 1, phases[i]);
            }
        }

        public void ReflashStreamWithSameComposition(IFlowStream myStream, FlashType flashType, double pressure, double temperature)
        {
            FlashStream(myStream, flashType, pressure, temperature);
        }

        public double CalculateDRhoDP(IFlowStream myStream, PhaseType phaseType)
        {
            Eos eos = PhaseEos(myStream, phaseType, out double v);
            return -1.0 / (v * v * eos.DPDV(v));
        }

        public double CalculateDRhoDT(IFlowStream myStream, PhaseType phaseType)
        {
            Eos eos = PhaseEos(myStream, phaseType, out double v);
            return eos.DPDT(v) / (v * v * eos.DPDV(v));
        }

        public double CalculateCv(IFlowStream myStream, PhaseType phaseType)
        {
            IPhase phase = myStream.GetPhaseByID(0);
            double[] x = Fractions(phase);
            return (IdealCp(x, phase.Temperature.Value) - R) / MolecularWeight(x);
        }

        private static double[] Fractions(IPhase phase)
        {
            return phase.ComponentMoleFractions.Select(f => f.Value).ToArray();
        }

        private double MolecularWeight(double[] x)
        {
            return Sum(x, c => c.MolecularWeight);
        }

        private double Sum(double[] x, Func<Compound, double> property)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++)
                sum += x[i] * property(compounds[i]);
            return sum;
        }

        /// <summary>Ideal-gas Cp of the mixture, J/kmol/K</summary>
        private double IdealCp(double[] x, double t)
        {
            return Sum(x, c => c.IdealGasCpCoefficients.Select((a, n) => a * Math.Pow(t, n)).Sum());
        }

        /// <summary>
        /// The equation of state at phase 0's pressure, temperature and composition, and the molar volume
        /// of its root for the phase type: the largest for vapour, the smallest for liquid
        /// </summary>
        private Eos PhaseEos(IFlowStream myStream, PhaseType phaseType, out double v)
        {
            IPhase phase = myStream.GetPhaseByID(0);
            double p = phase.Pressure.Value, t = phase.Temperature.Value;
            Eos eos = new Eos(compounds, Fractions(phase), t, p);
            double[] roots = eos.Roots();
            double z = phaseType == PhaseType.VapourPhase ? roots.Max()
                     : phaseType == PhaseType.LiquidPhase ? roots.Min() : eos.StableRoot();
            v = z * R * t / p;
            return eos;
        }

        /// <summary>
        /// Vapour-liquid split of feed z: Wilson K-values to start, Rachford-Rice, then successive
        /// substitution on the fugacity coefficients. Returns the molar vapour fraction, which is
        /// 0 or 1 or below for one phase.
        /// </summary>
        private double Split(double[] z, double p, double t, out double[] x, out double[] y)
        {
            int n = z.Length;
            double[] k = compounds.Take(n).Select(c => c.CriticalPressure / p *
                Math.Exp(5.373 * (1 + c.AcentricFactor) * (1 - c.CriticalTemperature / t))).ToArray();
            x = y = z;
            double beta = 0;
            for (int iteration = 0; iteration < 1000; iteration++)
            {
                beta = RachfordRice(z, k);
                if (beta <= 0 || beta >= 1)
                    return beta;
                double[] xi = new double[n], yi = new double[n];
                for (int i = 0; i < n; i++)
                {
                    xi[i] = z[i] / (1 + beta * (k[i] - 1));
                    yi[i] = k[i] * xi[i];
                }
                x = Normalised(xi);
                y = Normalised(yi);
                double[] lnPhiL = new Eos(compounds, x, t, p).StableLnPhi();
                double[] lnPhiV = new Eos(compounds, y, t, p).StableLnPhi();
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    double lnK = lnPhiL[i] - lnPhiV[i];
                    change += Math.Pow(lnK - Math.Log(k[i]), 2);
                    k[i] = Math.Exp(lnK);
                }
                if (change < 1e-20)
                    break;
            }
            // the trivial solution (both phases alike) is one phase
            if (k.All(ki => Math.Abs(Math.Log(ki)) < 1e-4))
                return -1;
            return beta;
        }

        private static double[] Normalised(double[] values)
        {
            double sum = values.Sum();
            return values.Select(v => v / sum).ToArray();
        }

        /// <summary>The vapour fraction that solves Rachford-Rice, or 0 or 1 where the feed has one phase</summary>
        private static double RachfordRice(double[] z, double[] k)
        {
            Func<double, double> f = beta => z.Select((zi, i) => zi * (k[i] - 1) / (1 + beta * (k[i] - 1))).Sum();
            if (f(0) <= 0)
                return 0;
            if (f(1) >= 0)
                return 1;
            double low = 0, high = 1;
            for (int i = 0; i < 100; i++)
            {
                double mid = 0.5 * (low + high);
                if (f(mid) > 0) low = mid; else high = mid;
            }
            return 0.5 * (low + high);
        }

        private Phase MakePhase(double[] x, PhaseType phaseType, double p, double t)
        {
            Eos eos = new Eos(compounds, x, t, p);
            double z = eos.StableRoot();
            double mw = MolecularWeight(x);
            double v = z * R * t / p;
            double cp = IdealCp(x, t);
            Phase phase = new Phase { PhaseType = phaseType };
            phase.ComponentMoleFractions.AddRange(x.Select(f => new RealValue { Value = f }));
            phase.Pressure.Value = p;
            phase.Temperature.Value = t;
            phase.MolecularWeight.Value = mw;
            phase.Density.Value = mw / v;
            phase.Cp.Value = cp / mw;
            phase.MolarVapourFraction.Value = phaseType == PhaseType.VapourPhase ? 1 : 0;

            // corresponding states on Kay's pseudo-critical constants
            double tc = Sum(x, c => c.CriticalTemperature);
            double pcAtm = Sum(x, c => c.CriticalPressure) / 101325.0;
            double omega = Sum(x, c => c.AcentricFactor);
            double xi = Math.Pow(tc, 1.0 / 6.0) / (Math.Sqrt(mw) * Math.Pow(pcAtm, 2.0 / 3.0));
            if (phaseType == PhaseType.VapourPhase)
            {
                // Thodos (micropoise) and Eucken
                double tr = t / tc;
                double muXi = 4.61 * Math.Pow(tr, 0.618) - 2.04 * Math.Exp(-0.449 * tr) + 1.94 * Math.Exp(-4.058 * tr) + 0.1;
                phase.Viscosity.Value = muXi / xi * 1e-7;
                phase.Conductivity.Value = phase.Viscosity.Value * (cp + 1.25 * R) / mw;
            }
            else
            {
                // Letsou-Stiel (centipoise) and Sato-Riedel with the normal boiling point taken at Tr = 0.6
                double tr = Math.Min(t / tc, 1.0);
                double muXi = 0.015174 - 0.02135 * tr + 0.0075 * tr * tr + omega * (0.042552 - 0.07674 * tr + 0.0340 * tr * tr);
                phase.Viscosity.Value = muXi / xi * 1e-3;
                phase.Conductivity.Value = 1.11 / Math.Sqrt(mw) * (3 + 20 * Math.Pow(1 - tr, 2.0 / 3.0)) / (3 + 20 * Math.Pow(0.4, 2.0 / 3.0));
            }
            return phase;
        }

        /// <summary>Peng-Robinson for one composition at one temperature and pressure</summary>
        private sealed class Eos
        {
            public readonly double a, b, dadT;
            private readonly double A, B, t;
            private readonly double[] x, sqrtA, bi;

            public Eos(Compound[] compounds, double[] x, double t, double p)
            {
                int n = x.Length;
                this.x = x; this.t = t;
                sqrtA = new double[n];
                bi = new double[n];
                double sumSqrtA = 0, dSumSqrtA = 0;
                for (int i = 0; i < n; i++)
                {
                    Compound c = compounds[i];
                    double kappa = 0.37464 + 1.54226 * c.AcentricFactor - 0.26992 * c.AcentricFactor * c.AcentricFactor;
                    double ac = 0.45724 * R * R * c.CriticalTemperature * c.CriticalTemperature / c.CriticalPressure;
                    double alphaRoot = 1 + kappa * (1 - Math.Sqrt(t / c.CriticalTemperature));
                    sqrtA[i] = Math.Sqrt(ac) * alphaRoot;
                    bi[i] = 0.07780 * R * c.CriticalTemperature / c.CriticalPressure;
                    sumSqrtA += x[i] * sqrtA[i];
                    dSumSqrtA += x[i] * -Math.Sqrt(ac) * kappa / (2 * Math.Sqrt(t * c.CriticalTemperature));
                    b += x[i] * bi[i];
                }
                a = sumSqrtA * sumSqrtA;
                dadT = 2 * sumSqrtA * dSumSqrtA;
                A = a * p / (R * R * t * t);
                B = b * p / (R * t);
            }

            /// <summary>The real compressibility factors above B, ascending</summary>
            public double[] Roots()
            {
                double c2 = -(1 - B), c1 = A - 3 * B * B - 2 * B, c0 = -(A * B - B * B - B * B * B);
                double q = (3 * c1 - c2 * c2) / 9, r = (9 * c2 * c1 - 27 * c0 - 2 * c2 * c2 * c2) / 54;
                double d = q * q * q + r * r;
                double[] roots;
                if (d > 0)
                    roots = new[] { Math.Cbrt(r + Math.Sqrt(d)) + Math.Cbrt(r - Math.Sqrt(d)) - c2 / 3 };
                else
                {
                    double theta = Math.Acos(r / Math.Sqrt(-q * q * q));
                    roots = Enumerable.Range(0, 3).Select(k => 2 * Math.Sqrt(-q) * Math.Cos((theta + 2 * Math.PI * k) / 3) - c2 / 3).ToArray();
                }
                return roots.Where(z => z > B).OrderBy(z => z).ToArray();
            }

            public double[] LnPhi(double z)
            {
                double log = Math.Log((z + (1 + Sqrt2) * B) / (z + (1 - Sqrt2) * B));
                return x.Select((xi, i) => bi[i] / b * (z - 1) - Math.Log(z - B)
                    - A / (2 * Sqrt2 * B) * (2 * sqrtA[i] / Math.Sqrt(a) - bi[i] / b) * log).ToArray();
            }

            /// <summary>The root of least Gibbs energy</summary>
            public double StableRoot()
            {
                return Roots().OrderBy(z => LnPhi(z).Select((l, i) => x[i] * l).Sum()).First();
            }

            public double[] StableLnPhi()
            {
                return LnPhi(StableRoot());
            }

            public double DPDV(double v)
            {
                double w = v * v + 2 * b * v - b * b;
                return -R * t / ((v - b) * (v - b)) + 2 * a * (v + b) / (w * w);
            }

            public double DPDT(double v)
            {
                return R / (v - b) - dadT / (v * v + 2 * b * v - b * b);
            }
        }
    }
}
