/*
 * Checks the mass flow of the three valve models against formulas worked out from the inlet
 * pressure, the outlet density and the throat area, with and without the choke check. Each test
 * gets a fresh gas vessel and vapour outlet stream from the constructor, and Flow passes the
 * vessel's current temperature and pressure as the valve inlet.
 */
using System;
using AspenTech.Hydraulics.PropertyUtilities;
using Blowdown;
using Xunit;

namespace TankModel.Tests
{
    // valve flow
    public class ValveModelTests
    {
        private readonly TankHoldup vessel;
        private readonly IFlowStream outStream;
        private readonly double density;

        public ValveModelTests()
        {
            FlowStream feed = Program.Feed("gas");
            vessel = Program.Vessel(feed);
            // xUnit runs the constructor again for each test, so no test sees another test's
            // vessel state. The density comes from the vapour outlet stream's phase 0.
            outStream = vessel.SetValveInput(feed, Program.Package);
            density = outStream.GetPhaseByID(0).Density.Value;
        }

        private double Flow(ValveModel valve, double outletP, bool checkChoke, out bool isChoked)
        {
            return valve.ComputeMassFlowRate(Program.Package, outStream, vessel.VesselTemperature, vessel.VesselPressure,
                outletP, checkChoke, out isChoked);
        }

        [Fact]
        public void SupersonicFlowIsCappedAtTheChokedFlow()
        {
            SupersonicValve valve = new SupersonicValve();
            // Without the choke check, the supersonic flow is the throat area × √(inlet pressure ×
            // density). With the check, the flow must be choked and fall between 10 % and 99 % of
            // that value.
            double simple = valve.flowArea(valve.ThroatDiameter) * Math.Sqrt(vessel.VesselPressure * density);

            Assert.Equal(simple, Flow(valve, Program.BackPressure, false, out bool notChecked), 9);
            Assert.False(notChecked);
            double flow = Flow(valve, Program.BackPressure, true, out bool isChoked);
            Assert.True(isChoked);
            Assert.InRange(flow, 0.1 * simple, 0.99 * simple);

            valve.ValveOpenPercent = 50;
            // At 50 % open the expected flow is a quarter of the full-open flow, (0.5)².
            Assert.Equal(simple / 4, Flow(valve, Program.BackPressure, false, out notChecked), 9);
        }

        [Fact]
        public void ResistanceFlowUnderTheChokedFlowIsKTimesTheRootOfDPTimesDensity()
        {
            SimpleResistanceValve valve = new SimpleResistanceValve { KValue = 1e-6 };
            // A drop of only 1e4 below the vessel pressure stays unchoked, so the flow is
            // K·√(ΔP·ρ) = 1e-6·√(1e4·ρ).
            double flow = Flow(valve, vessel.VesselPressure - 1e4, true, out bool isChoked);

            Assert.False(isChoked);
            Assert.Equal(1e-6 * Math.Sqrt(1e4 * density), flow, 12);
        }

        [Fact]
        public void SubsonicFlowUnderTheChokedFlowGrowsWithThePressureDrop()
        {
            SubsonicValve valve = new SubsonicValve();
            double inletP = vessel.VesselPressure, outletP = inletP - 1e4;
            double flow = Flow(valve, outletP, true, out bool isChoked);

            Assert.False(isChoked);
            // Unchoked subsonic flow = area × √((Pin² − Pout²)·ρ / Pin), written here as a product
            // of the sum and the difference. Halving the opening again quarters it.
            Assert.Equal(valve.flowArea(valve.ThroatDiameter) * Math.Sqrt((inletP + outletP) * (inletP - outletP) * density / inletP), flow, 12);

            valve.ValveOpenPercent = 50;
            Assert.Equal(flow / 4, Flow(valve, outletP, true, out isChoked), 12);
        }
    }
}
