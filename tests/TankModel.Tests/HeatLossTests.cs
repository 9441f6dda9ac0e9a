/*
 * Checks the heat-loss calculations on vessels configured for the example feeds. The simple loss
 * is checked against a hand-worked number. The detailed loss is checked for its sign, for finite
 * coefficients and for level-weighted inside coefficients. The liquid-wall coefficient is checked
 * against a hand-built correlation, and the loss is checked to be zero when ambient and vessel
 * temperatures are equal.
 */
using System;
using AspenTech.Hydraulics.PropertyUtilities;
using Blowdown;
using Xunit;

namespace TankModel.Tests
{
    // heat loss
    public class HeatLossTests
    {
        [Fact]
        public void SimpleLossIsUATimesTheTemperatureDifferenceLessTheExternalDuty()
        {
            // Gives 10 × 2 × (350 − 300) − 100 = 900, which must match to 12 decimal places. The
            // next call has the other temperature below 300 and no duty, so its loss comes out
            // negative.
            Assert.Equal(10 * 2 * (350 - 300) - 100, HeatLoss.CalculateSimpleLoss(10, 300, 350, 2, 100), 12);
            Assert.True(HeatLoss.CalculateSimpleLoss(10, 300, 250, 2, 0) < 0);
        }

        [Fact]
        public void DetailedLossWithFixedUWeighsTheInsideCoefficientsByTheLevel()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            vessel.InsideLiqU = 500;
            vessel.AmbientTemperature = 250;
            // This is the fractional fill, liquid height over vessel height. It is read before the
            // call so that the expected mix uses the same level the model sees.
            double level = vessel.LiqHeight / vessel.VesselHeight;

            double loss = HeatLoss.CalculateDetailedLoss(vessel, feed, DetailedUType.FixedU, 0, 1.0);

            Assert.True(loss > 0);
            // InsideU must be the level-weighted mean of the liquid value 500 and a vapour-side
            // value of 200. For example, a level of 0.3 gives 0.3 × 500 + 0.7 × 200 = 290.
            Assert.Equal(level * 500 + (1 - level) * 200, vessel.InsideU, 9);
        }

        [Fact]
        public void DetailedLossWithUpdateUGivesFinitePositiveCoefficients()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            vessel.AmbientTemperature = 250;

            double loss = HeatLoss.CalculateDetailedLoss(vessel, feed, DetailedUType.UpdateU, 0, 1.0);

            Assert.True(double.IsFinite(loss) && loss > 0);
            foreach (double u in new[] { vessel.OutsideU, vessel.InsideVapU, vessel.InsideLiqU, vessel.InsideU })
                Assert.True(double.IsFinite(u) && u > 0);
            // A level-weighted mean can never fall outside its two inputs, so the combined inside
            // coefficient must lie between the vapour and liquid ones.
            Assert.InRange(vessel.InsideU, Math.Min(vessel.InsideVapU, vessel.InsideLiqU), Math.Max(vessel.InsideVapU, vessel.InsideLiqU));
        }

        [Fact]
        public void LiquidWallGrashofNumberTakesOneOverTheTemperatureAsTheExpansionCoefficient()
        {
            FlowStream feed = Program.Feed("twophase");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            vessel.InnerTemperature = vessel.VesselTemperature + 20;
            IPhase liq = feed.GetPhaseByType(PhaseType.LiquidPhase);
            double k = liq.Conductivity.Value, mu = liq.Viscosity.Value;
            // The Grashof number is built by hand with 1/T as the expansion coefficient, a 20 K
            // wall-to-fluid difference, the vessel diameter as the length, and (ρ/μ)² for density
            // squared over viscosity squared.
            double gr = 9.80665 / vessel.VesselTemperature * 20 * Math.Pow(vessel.VesselDiameter, 3) * Math.Pow(liq.Density.Value / mu, 2);
            double pr = liq.Cp.Value * mu / k;

            // The expected coefficient is a Nusselt number of 0.775 (Gr Pr)^0.21 times the
            // conductivity over the vessel height, and it must match to 6 decimal places.
            Assert.Equal(0.775 * Math.Pow(gr * pr, 0.21) * k / vessel.VesselHeight, HeatLoss.CalculateHLiqWall(vessel, feed), 6);
        }

        [Fact]
        public void DetailedLossAtAmbientTemperatureIsNone()
        {
            FlowStream feed = Program.Feed("gas");
            TankHoldup vessel = Vessels.Configured(feed, Program.Package);
            vessel.AmbientTemperature = vessel.VesselTemperature;

            // With no temperature difference the loss must be exactly zero. Both the inside and
            // outside coefficients are then expected to hold exactly 0.1.
            Assert.Equal(0, HeatLoss.CalculateDetailedLoss(vessel, feed, DetailedUType.UpdateU, 0, 1.0));
            Assert.Equal(0.1, vessel.InsideU);
            Assert.Equal(0.1, vessel.OutsideU);
        }
    }
}
