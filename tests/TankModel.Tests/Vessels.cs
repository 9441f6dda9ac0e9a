/*
 * Builds the shared test fixtures: a second compound and a property package for an all-liquid
 * feed, a vessel configured from a feed, and one balance step driven by a choked supersonic valve.
 * Step works out the valve flow from the vessel state before DoBalance changes it, and returns
 * that flow so tests can compare the mass drop.
 */
using AspenTech.Hydraulics.PropertyUtilities;
using Blowdown;
using PengRobinson;
using TankModel;

namespace TankModel.Tests
{
    /// <summary>The feeds and vessels the tests start from, set up as the example program does</summary>
    internal static class Vessels
    {
        public static readonly Compound NButane = new Compound("n-butane", 58.123, 425.12, 37.96e5, 0.200, 9.487e3, 331.3, -0.1108, -2.822e-6);
        public static readonly PengRobinsonPackage LiquidPackage = new PengRobinsonPackage(NButane, Program.NPentane);

        /// <summary>
        /// LiquidFeedFillsTheVesselWithLiquid checks that this feed has a single phase. It pairs
        /// with LiquidPackage.
        /// </summary>
        public static FlowStream Liquid() => Program.Feed(20e5, 300, 0.5, 0.5);

        public static TankHoldup Configured(IFlowStream feed, IPhysicalPropertyPackage package)
        {
            TankHoldup vessel = Program.Vessel(feed);
            vessel.ConfigureVessel(feed, package);
            return vessel;
        }

        /// <summary>One time step as the example takes it</summary>
        public static double Step(TankHoldup vessel, IFlowStream feed, HLCalcuationType heatLoss, OperatingMode mode, double time = 0)
        {
            vessel.CurrentTime = time;
            IFlowStream outStream = vessel.SetValveInput(feed, Program.Package);
            // The flow is taken with the choke check against Program.BackPressure, then removed
            // over a step of 1.0.
            double flow = new SupersonicValve().ComputeMassFlowRate(Program.Package, outStream, vessel.VesselTemperature,
                vessel.VesselPressure, Program.BackPressure, true, out bool choked);
            vessel.DoBalance(feed, Program.Package, outStream, 1.0, flow, heatLoss, DetailedUType.FixedU, mode);
            return flow;
        }
    }
}
