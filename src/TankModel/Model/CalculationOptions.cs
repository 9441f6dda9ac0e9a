/*
 * Enumerations for the operating mode, the heat-loss calculation type, and whether detailed heat
 * loss keeps fixed or recomputed film coefficients.
 */
using AspenTech.Hydraulics.PropertyUtilities;

namespace TankModel
{
    public enum OperatingMode
    {
        Adiabatic = 0,
        FireDuty = 1,
        FireAPI521 = 2,
        FireStephanBoltzmann = 3,
    }

    public enum HLCalcuationType
    {
        Simple = 0,
        Detailed = 1,
        None = 2
    }

    public enum DetailedUType
    {
        FixedU = 0,
        UpdateU = 1
    }
}
