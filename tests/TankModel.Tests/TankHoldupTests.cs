/*
 * Checks how a TankHoldup vessel is filled from a feed, which phase its valve draws, how one
 * balance step moves its mass, temperature and pressure, and how its wetted area is found. Most
 * tests build the feed and vessel through Program and Vessels, then compare the vessel's
 * properties with values worked out here from the feed phases and the vessel shape. The Heating
 * helper isolates the energy terms by taking one step with no outflow.
 */
using System;
using AHResources;
using AspenTech.Hydraulics.PropertyUtilities;
using Blowdown;
using Xunit;

namespace TankModel.Tests
{
    public class TankHoldupTests
    {
        // vessel set-up

        [Fact]
        public void VapourFeedFillsTheVesselWithVapour()
        {
            FlowStream feed = Program.Feed("gas");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            IPhase vapour = feed.GetPhaseByType(PhaseType.VapourPhase);

            // The expected values imply a cylinder 1 across and 1.5 tall: volume is π·0.25 (the
            // end disc) × 1.5, and area is the side wall π·1·1.5 plus two end discs of π·0.25
            // each.
            Assert.Equal(Math.PI * 0.25 * 1.5, vessel.VesselVolume, 9);
            Assert.Equal(Math.PI * 1.5 + 2 * Math.PI * 0.25, vessel.VesselTotalArea, 9);
            Assert.Equal(1, vessel.TankNumberofPhases);
            Assert.Equal(0, vessel.LiqHeight);
            // A pure vapour feed fills the whole volume, so the mass is vapour density × volume
            // and the moles are that mass over the vapour molecular weight.
            Assert.Equal(vapour.Density.Value * vessel.VesselVolume, vessel.VesselTotalMass, 9);
            Assert.Equal(vessel.VesselTotalMass / vapour.MolecularWeight.Value, vessel.VesselVapMoles, 9);
        }

        [Fact]
        public void LiquidFeedFillsTheVesselWithLiquid()
        {
            FlowStream feed = Vessels.Liquid();
            TankHoldup vessel = Vessels.Configured(feed, Vessels.LiquidPackage);
            IPhase liquid = feed.GetPhaseByType(PhaseType.LiquidPhase);

            Assert.Equal(1, feed.NumberOfPhases);
            // A liquid-only vessel is expected to be full to the top, with no vapour mass left.
            Assert.Equal(vessel.VesselHeight, vessel.LiqHeight);
            Assert.Equal(liquid.Density.Value * vessel.VesselVolume, vessel.VesselLiqMass, 9);
            Assert.Equal(0, vessel.VesselVapMass);
        }

        [Fact]
        public void TwoPhaseFeedWithAGivenLevelSplitsTheVolumeAtThatLevel()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Program.Vessel(feed);
            // Both level settings are made before ConfigureVessel so that it uses the given 0.5
            // level rather than the equilibrium split tested next.
            vessel.IsInitLiqHeightSpecified = true;
            vessel.InitLiqHeight = 0.5;
            vessel.ConfigureVessel(feed, Program.Package);

            Assert.Equal(2, vessel.TankNumberofPhases);
            Assert.Equal(0.5, vessel.LiqHeight);
            // At a 0.5 level the liquid volume is the end-disc area π·0.25 × 0.5, and each phase's
            // mass is its volume times that phase's feed density.
            Assert.Equal(Math.PI * 0.25 * 0.5, vessel.LiqVol, 9);
            Assert.Equal(vessel.VapVol * feed.GetPhaseByType(PhaseType.VapourPhase).Density.Value, vessel.VesselVapMass, 9);
            Assert.Equal(vessel.LiqVol * feed.GetPhaseByType(PhaseType.LiquidPhase).Density.Value, vessel.VesselLiqMass, 9);
        }

        [Fact]
        public void TwoPhaseFeedWithoutALevelTakesItsSplitFromTheEquilibrium()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            double vapourFraction = feed.GetPhaseByID(0).MolarVapourFraction.Value;

            // This guards the test: the feed must really hold both phases before the level is
            // required to sit strictly inside the vessel.
            Assert.InRange(vapourFraction, 0.01, 0.99);
            Assert.InRange(vessel.LiqHeight, 0.01, vessel.VesselHeight - 0.01);
            // The liquid's share of the moles must equal one minus the feed's molar vapour
            // fraction, and the two phase volumes must add up to the vessel volume.
            Assert.Equal(1 - vapourFraction, vessel.VesselLiqMoles / vessel.VesselTotalMoles, 9);
            Assert.Equal(vessel.VesselVolume, vessel.VapVol + vessel.LiqVol, 9);
        }

        // valve inlet

        [Fact]
        public void ValveTakesVapourWhileTheLevelIsUnderIt()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Program.Vessel(feed);
            IFlowStream outStream = vessel.SetValveInput(feed, Program.Package);

            // The valve sits above the equilibrium level, so the outlet stream must be vapour
            // only. Phase 1 is checked for its type, and phase 0 for the vapour fraction and
            // density.
            Assert.True(vessel.LiqHeight < vessel.PosValve);
            Assert.Equal(1, outStream.NumberOfPhases);
            Assert.Equal(PhaseType.VapourPhase, outStream.GetPhaseByID(1).PhaseType);
            Assert.Equal(1.0, outStream.GetPhaseByID(0).MolarVapourFraction.Value);
            Assert.Equal(feed.GetPhaseByType(PhaseType.VapourPhase).Density.Value, outStream.GetPhaseByID(0).Density.Value, 9);
        }

        [Fact]
        public void ValveTakesLiquidFromALiquidFullVessel()
        {
            FlowStream feed = Vessels.Liquid();
            IFlowStream outStream = Program.Vessel(feed).SetValveInput(feed, Vessels.LiquidPackage);

            Assert.Equal(PhaseType.LiquidPhase, outStream.GetPhaseByID(1).PhaseType);
            // From a liquid-full vessel the outlet stream is liquid with a vapour fraction of 0.
            Assert.Equal(0.0, outStream.GetPhaseByID(0).MolarVapourFraction.Value);
        }

        // time step

        [Fact]
        public void GasStepRemovesFlowTimesStepAndLowersTemperatureAndPressure()
        {
            FlowStream feed = Program.Feed("gas");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            double mass = vessel.VesselTotalMass, pressure = vessel.VesselPressure, temperature = vessel.VesselTemperature;

            // Vessels.Step returns the mass flow it removed. With a step of 1.0, the vessel mass
            // must fall by exactly that flow, and the gas must cool and lose pressure as it
            // expands.
            double flow = Vessels.Step(vessel, feed, HLCalcuationType.None, OperatingMode.Adiabatic);

            Assert.True(flow > 0);
            Assert.Equal(mass - flow, vessel.VesselTotalMass, 9);
            Assert.True(vessel.VesselTemperature < temperature);
            Assert.True(vessel.VesselPressure < pressure);
        }

        [Fact]
        public void TwoPhaseStepKeepsTheInventoryInBothPhasesAndFillsTheVessel()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            double mass = vessel.VesselTotalMass, pressure = vessel.VesselPressure;

            double flow = Vessels.Step(vessel, feed, HLCalcuationType.None, OperatingMode.Adiabatic);

            Assert.Equal(2, feed.NumberOfPhases);
            Assert.True(vessel.VesselPressure < pressure);
            Assert.Equal(mass - flow, vessel.VesselTotalMass, 9);
            // After the step, the phase masses must still add up to the total and the phase
            // volumes to the vessel volume.
            Assert.Equal(vessel.VesselTotalMass, vessel.VesselVapMass + vessel.VesselLiqMass, 9);
            Assert.Equal(vessel.VesselVolume, vessel.VapVol + vessel.LiqVol, 9);
        }

        [Fact]
        public void LiquidOutflowLowersTheLevelByTheVolumeDrawn()
        {
            FlowStream feed = Vessels.Liquid();
            TankHoldup vessel = Program.Vessel(feed);
            IFlowStream outStream = vessel.SetValveInput(feed, Vessels.LiquidPackage);
            double mass = vessel.VesselLiqMass;
            double density = feed.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;

            // With a step of 1.0 and a flow of 2.0, the liquid mass drops by 2.0. The level drops
            // by the drawn volume, 2.0 / density, divided by the cross-section π·0.25.
            vessel.DoMassBalance(feed, Vessels.LiquidPackage, outStream, 1.0, 2.0);

            Assert.Equal(mass - 2.0, vessel.VesselLiqMass, 9);
            Assert.Equal(vessel.VesselHeight - 2.0 / density / (Math.PI * 0.25), vessel.LiqHeight, 9);
        }

        // heat loss (through the energy balance), fire and extra duty: one step with no flow and no heat loss
        // changes the temperature by the extra duty alone

        private static double Heating(FlowStream feed, OperatingMode mode, HLCalcuationType heatLoss = HLCalcuationType.None,
            Action<TankHoldup> setUp = null)
        {
            TankHoldup vessel = Program.Vessel(feed);
            setUp?.Invoke(vessel);
            IFlowStream outStream = vessel.SetValveInput(feed, Program.Package);
            double temperature = vessel.VesselTemperature;
            // A flow of 0.0 over a step of 1.0 leaves only the heat terms, so the returned
            // temperature change is the effect of the chosen mode and heat-loss type.
            vessel.DoBalance(feed, Program.Package, outStream, 1.0, 0.0, heatLoss, DetailedUType.FixedU, mode);
            return vessel.VesselTemperature - temperature;
        }

        [Fact]
        public void AdiabaticAddsNoHeatAndSimpleLossCoolsAHotVessel()
        {
            // With no heat loss the adiabatic step leaves the temperature unchanged, while the
            // Simple heat-loss type must lower it.
            Assert.Equal(0, Heating(Program.Feed("gas"), OperatingMode.Adiabatic), 9);
            Assert.True(Heating(Program.Feed("gas"), OperatingMode.Adiabatic, HLCalcuationType.Simple) < 0);
        }

        [Theory]
        [InlineData(OperatingMode.FireDuty)]
        [InlineData(OperatingMode.FireAPI521)]
        public void FireHeatsOnlyAVesselHoldingLiquid(OperatingMode mode)
        {
            // Both fire modes get the same heat-flux coefficients. The gas-only vessel must not
            // warm at all, while the two-phase vessel must warm by more than 0.1.
            Action<TankHoldup> fire = vessel => { vessel.HeatFluxC1 = 1e5; vessel.HeatFluxC3 = 1; };
            Assert.Equal(0, Heating(Program.Feed("gas"), mode, setUp: fire), 9);
            Assert.True(Heating(Program.Feed("twophase"), mode, setUp: fire) > 0.1);
        }

        [Fact]
        public void StephanBoltzmannDutyComesFromTheEmissivitiesAndTemperatures()
        {
            FlowStream feed = Program.Feed("gas");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            // Expected rise = net radiation / (mass × Cv). The radiation is area × 5.67e-8 (the
            // Stefan–Boltzmann constant) × (flame emissivity·Tflame⁴ − vessel
            // emissivity·Tvessel⁴), taken over the step of 1.0.
            double heatCapacity = vessel.VesselTotalMass * Program.Package.CalculateCv(feed, PhaseType.VapourPhase);
            double duty = vessel.VesselTotalArea * 5.67e-8 *
                (vessel.FlameEmissivity * Math.Pow(vessel.FlameTemperature, 4) - vessel.VesselEmissivity * Math.Pow(vessel.VesselTemperature, 4));

            Assert.Equal(duty / heatCapacity, Heating(feed, OperatingMode.FireStephanBoltzmann), 6);
            // With equal emissivities and temperatures the two radiation terms cancel, so the
            // temperature must not change.
            Assert.Equal(0, Heating(feed, OperatingMode.FireStephanBoltzmann, setUp: v =>
            {
                v.FlameEmissivity = v.VesselEmissivity;
                v.FlameTemperature = v.VesselTemperature;
            }), 9);
        }

        // wetted area

        [Fact]
        public void WettedAreaIsTheWallUnderTheInitialLevel()
        {
            TankHoldup vessel = new TankHoldup { InitLiqHeight = 0.5 };
            // The wetted area is the side wall under the level, π × diameter × 0.5. End discs are
            // not counted.
            Assert.Equal(Math.PI * vessel.VesselDiameter * 0.5, vessel.InitWettedArea(), 12);
        }

        [Fact]
        public void WettedAreaFailsWithTheResourceMessageForALevelAboveTheVessel()
        {
            TankHoldup vessel = new TankHoldup { InitLiqHeight = 2.0 };

            // A level of 2.0 is taller than the default vessel. The failure is a plain Exception
            // carrying the WettedAreaCalcFailed message, wrapping an ArgumentOutOfRangeException
            // whose message contains the formatted level.
            Exception error = Assert.Throws<Exception>(() => vessel.InitWettedArea());

            Assert.Equal(Resources.WettedAreaCalcFailed, error.Message);
            Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);
            Assert.Contains(string.Format(Resources.InitialLiquidHeightTooLarge, 2.0.ToString()), error.InnerException.Message);
        }
    }
}
