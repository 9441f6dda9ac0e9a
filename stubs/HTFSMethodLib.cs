// Stand-in for the proprietary AspenTech.Hydraulics.HTFSMethodLib library that TankModel was
// written against (choked flow, dimensionless numbers). It holds only the members that TankModel
// calls, written from those calls.
using System;
using AspenTech.Hydraulics.PropertyUtilities;

namespace AspenTech.Hydraulics.HTFSMethodLib
{
    public static class HTFSUtility
    {
        /// <summary>
        /// The isentropic critical (choked) mass flow, kg/s, of the stream's fluid through the throat
        /// at the inlet pressure, with k = Cp/Cv of the stream's overall phase
        /// </summary>
        public static double CalculateChokedFlow(IPhysicalPropertyPackage myPPP, IFlowStream myStream,
            double pipeArea, double throatArea, double inletP, double outletP)
        {
            IPhase phase = myStream.GetPhaseByID(0);
            double k = phase.Cp.Value / myPPP.CalculateCv(myStream, PhaseType.OverallPhase);
            double criticalFactor = Math.Pow(2.0 / (k + 1.0), (k + 1.0) / (k - 1.0));
            return throatArea * Math.Sqrt(k * inletP * phase.Density.Value * criticalFactor);
        }
    }

    public static class DimensionlessNumbers
    {
        public const double Gravity = 9.80665;

        public static double PrandtlNumber(double cp, double viscosity, double conductivity)
        {
            return cp * viscosity / conductivity;
        }

        public static double GrashofNumber(double beta, double t1, double t2, double length, double viscosity, double density)
        {
            return Gravity * beta * Math.Abs(t1 - t2) * Math.Pow(length, 3) * density * density / (viscosity * viscosity);
        }
    }
}
