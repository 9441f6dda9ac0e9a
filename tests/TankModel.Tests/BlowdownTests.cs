/*
 * Runs the example program's whole blowdown for each named feed and checks the trace: pressure
 * falls on every step, ends at or below the back pressure, and the liquid level ends no higher
 * than it started. It also checks that a run which throws makes Main return exit code 1.
 */
using System.Linq;
using Blowdown;
using Xunit;

namespace TankModel.Tests
{
    // a whole blowdown, run by the example program
    public class BlowdownTests
    {
        [Theory]
        [InlineData("gas")]
        [InlineData("twophase")]
        public void BlowdownFallsToBackPressure(string feed)
        {
            Step[] steps = Program.Run(new[] { feed, "supersonic", "Simple", "FixedU", "Adiabatic" }).ToArray();

            // Pairs each step with the next one, so a single step that holds or raises the
            // pressure fails the test.
            Assert.All(steps.Zip(steps.Skip(1)), pair => Assert.True(pair.Second.Pressure < pair.First.Pressure));
            Assert.True(steps.Last().Pressure <= Program.BackPressure);
            Assert.True(steps.Last().LiquidHeight <= steps.First().LiquidHeight);
        }

        [Fact]
        public void ModelErrorEndsTheExampleWithANonZeroExitCode()
        {
            // This run uses FireAPI521 with an initial liquid height of 2.0 m. Main catches any
            // exception and returns 1, so this test passes only if the run throws.
            Assert.Equal(1, Program.Main(new[] { "twophase", "supersonic", "Simple", "FixedU", "FireAPI521", "2.0" }));
        }
    }
}
