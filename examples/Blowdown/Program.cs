// Example host program: does the host's part for TankModel (property package, feed stream, valve and
// time loop) and runs a whole vessel blowdown on the Peng-Robinson stand-in in stubs/.
// Usage: Blowdown [gas|twophase] [resistance|supersonic|subsonic] [Simple|Detailed|None]
//                 [FixedU|UpdateU] [Adiabatic|FireDuty|FireAPI521|FireStephanBoltzmann] [initial liquid height, m]
using System;
using System.Collections.Generic;
using System.Globalization;
using AspenTech.Hydraulics.PropertyUtilities;
using PengRobinson;
using TankModel;

namespace Blowdown
{
    public record Step(double Time, double Pressure, double Temperature, double MassFlow, bool Choked, double LiquidHeight);

    public static class Program
    {
        public const double BackPressure = 101325.0;   // Pa
        public const double TimeStep = 1.0;            // s
        public const double EndTime = 3000.0;          // s
        public const int PrintEvery = 100;             // steps

        // molecular weight, Tc (K), Pc (Pa), acentric factor, ideal-gas Cp (J/kmol/K) = c0 + c1 T + c2 T^2 + c3 T^3
        public static readonly Compound Methane = new Compound("methane", 16.043, 190.56, 45.99e5, 0.011, 19.25e3, 52.13, 1.197e-2, -1.132e-5);
        public static readonly Compound NPentane = new Compound("n-pentane", 72.150, 469.7, 33.70e5, 0.252, -3.626e3, 487.3, -0.2580, 5.305e-5);
        public static readonly PengRobinsonPackage Package = new PengRobinsonPackage(Methane, NPentane);

        public static int Main(string[] args)
        {
            Console.WriteLine("{0,8} {1,10} {2,8} {3,10} {4,7} {5,8}", "t (s)", "P (bar)", "T (K)", "flow (kg/s)", "choked", "level (m)");
            Step last = null;
            int count = 0;
            try
            {
                foreach (Step step in Run(args))
                {
                    last = step;
                    if (++count % PrintEvery == 0)
                        Print(step);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message + (ex.InnerException != null ? " " + ex.InnerException.Message : ""));
                return 1;
            }
            if (last != null && count % PrintEvery != 0)
                Print(last);
            return 0;
        }

        private static void Print(Step step)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,8:F0} {1,10:F4} {2,8:F2} {3,10:F4} {4,7} {5,8:F4}",
                step.Time, step.Pressure / 1e5, step.Temperature, step.MassFlow, step.Choked, step.LiquidHeight));
        }

        /// <summary>
        /// The named feed: gas is methane at 100 bar and 450 K (warm enough that it stays vapour when the
        /// vessel cools without heat loss), twophase 0.6 methane / 0.4 n-pentane at 50 bar and 300 K
        /// </summary>
        public static FlowStream Feed(string name)
        {
            return name switch
            {
                "gas" => Feed(100e5, 450, 1.0, 0.0),
                "twophase" => Feed(50e5, 300, 0.6, 0.4),
                _ => throw new ArgumentException("unknown feed " + name)
            };
        }

        /// <summary>A feed stream of the package's compounds at pressure (Pa) and temperature (K)</summary>
        public static FlowStream Feed(double pressure, double temperature, params double[] moleFractions)
        {
            FlowStream feed = new FlowStream(0);
            IPhase overall = feed.GetPhaseByID(0);
            overall.Pressure.Value = pressure;
            overall.Temperature.Value = temperature;
            foreach (double fraction in moleFractions)
                overall.ComponentMoleFractions.Add(new RealValue { Value = fraction });
            return feed;
        }

        /// <summary>A vessel of the default geometry at the feed's pressure and temperature, which it does not copy itself</summary>
        public static TankHoldup Vessel(IFlowStream feed)
        {
            TankHoldup vessel = new TankHoldup();
            vessel.VesselPressure = feed.GetPhaseByID(0).Pressure.Value;
            vessel.VesselTemperature = feed.GetPhaseByID(0).Temperature.Value;
            return vessel;
        }

        /// <summary>Sets up the vessel, feed and valve that the arguments name and runs the blowdown step by step</summary>
        public static IEnumerable<Step> Run(string[] args)
        {
            string valveName = args.Length > 1 ? args[1] : "supersonic";
            HLCalcuationType heatLoss = args.Length > 2 ? Enum.Parse<HLCalcuationType>(args[2]) : HLCalcuationType.Simple;
            DetailedUType uOption = args.Length > 3 ? Enum.Parse<DetailedUType>(args[3]) : DetailedUType.FixedU;
            OperatingMode mode = args.Length > 4 ? Enum.Parse<OperatingMode>(args[4]) : OperatingMode.Adiabatic;

            FlowStream feed = Feed(args.Length > 0 ? args[0] : "gas");
            ValveModel valve = valveName switch
            {
                "resistance" => new SimpleResistanceValve { KValue = 1e-4 },
                "supersonic" => new SupersonicValve(),
                "subsonic" => new SubsonicValve { ThroatDiameter = 0.01 },
                _ => throw new ArgumentException("unknown valve " + valveName)
            };

            TankHoldup vessel = Vessel(feed);
            if (args.Length > 5)
            {
                vessel.IsInitLiqHeightSpecified = true;
                vessel.InitLiqHeight = double.Parse(args[5], CultureInfo.InvariantCulture);
            }
            // fire: FireDuty gives C1 + C2 t + C3 (C4 - T) + C5 level/initial level, FireAPI521 C1 (C3 wetted area)^0.82
            vessel.HeatFluxC1 = 2000;
            vessel.HeatFluxC2 = 0;
            vessel.HeatFluxC3 = 1;
            vessel.HeatFluxC4 = vessel.VesselTemperature;
            vessel.HeatFluxC5 = 0;

            for (double t = 0; vessel.VesselPressure > BackPressure && t < EndTime; t += TimeStep)
            {
                vessel.CurrentTime = t;
                IFlowStream outStream = vessel.SetValveInput(feed, Package);
                double flow = valve.ComputeMassFlowRate(Package, outStream, vessel.VesselTemperature, vessel.VesselPressure,
                    BackPressure, true, out bool choked);
                vessel.DoBalance(feed, Package, outStream, TimeStep, flow, heatLoss, uOption, mode);
                yield return new Step(t + TimeStep, vessel.VesselPressure, vessel.VesselTemperature, flow, choked, vessel.LiqHeight);
            }
        }
    }
}
