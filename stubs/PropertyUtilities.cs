// Stand-in for the proprietary AspenTech.Hydraulics.PropertyUtilities library that TankModel was
// written against (streams, phases, the physical property package's interface). It holds only the
// types and members that TankModel calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AspenTech.Hydraulics.PropertyUtilities
{
    public enum PhaseType { OverallPhase, VapourPhase, LiquidPhase }

    public enum FlashType { TemperaturePressure }

    public interface IRealValue
    {
        double Value { get; set; }
    }

    public class RealValue : IRealValue
    {
        /// <summary>The marker of a value that was never given</summary>
        public const double FEMPTY = -32767;

        public double Value { get; set; }
    }

    /// <summary>Mole fractions of the compounds of a phase, in the package's compound order</summary>
    public class RealValueList : List<IRealValue>
    {
        public void Normalise()
        {
            double sum = this.Sum(fraction => fraction.Value);
            foreach (IRealValue fraction in this)
                fraction.Value /= sum;
        }
    }

    public interface IPhase
    {
        IRealValue Pressure { get; }            // Pa
        IRealValue Temperature { get; }         // K
        IRealValue Density { get; }             // kg/m3
        IRealValue MolecularWeight { get; }     // kg/kmol
        IRealValue Cp { get; }                  // J/kg/K
        IRealValue MolarVapourFraction { get; }
        IRealValue MassFraction { get; }
        IRealValue Conductivity { get; }        // W/m/K
        IRealValue Viscosity { get; }           // Pa s
        PhaseType PhaseType { get; set; }
        int NumberOfCompounds { get; }
        RealValueList ComponentMoleFractions { get; }
        void UpdatePhaseByValue(IPhase phase);
    }

    public class Phase : IPhase
    {
        public IRealValue Pressure { get; } = new RealValue();
        public IRealValue Temperature { get; } = new RealValue();
        public IRealValue Density { get; } = new RealValue();
        public IRealValue MolecularWeight { get; } = new RealValue();
        public IRealValue Cp { get; } = new RealValue();
        public IRealValue MolarVapourFraction { get; } = new RealValue();
        public IRealValue MassFraction { get; } = new RealValue();
        public IRealValue Conductivity { get; } = new RealValue();
        public IRealValue Viscosity { get; } = new RealValue();
        public PhaseType PhaseType { get; set; }
        public int NumberOfCompounds => ComponentMoleFractions.Count;
        public RealValueList ComponentMoleFractions { get; } = new RealValueList();

        /// <summary>Copies the values, type and composition of another phase into this one</summary>
        public void UpdatePhaseByValue(IPhase phase)
        {
            Pressure.Value = phase.Pressure.Value;
            Temperature.Value = phase.Temperature.Value;
            Density.Value = phase.Density.Value;
            MolecularWeight.Value = phase.MolecularWeight.Value;
            Cp.Value = phase.Cp.Value;
            MolarVapourFraction.Value = phase.MolarVapourFraction.Value;
            MassFraction.Value = phase.MassFraction.Value;
            Conductivity.Value = phase.Conductivity.Value;
            Viscosity.Value = phase.Viscosity.Value;
            PhaseType = phase.PhaseType;
            ComponentMoleFractions.Clear();
            ComponentMoleFractions.AddRange(phase.ComponentMoleFractions.Select(x => new RealValue { Value = x.Value }));
        }
    }

    public interface IFlowStream
    {
        /// <summary>The number of phases besides the overall phase (id 0)</summary>
        int NumberOfPhases { get; set; }
        IPhase GetPhaseByID(int id);
        void SetPhaseByID(int id, IPhase phase);
        IPhase GetPhaseByType(PhaseType phaseType);
    }

    public class FlowStream : IFlowStream, ICloneable
    {
        private readonly List<IPhase> phases = new List<IPhase>();

        /// <summary>A stream of the overall phase (id 0) and numberOfPhases phases (ids 1..numberOfPhases)</summary>
        public FlowStream(int numberOfPhases)
        {
            phases.Add(new Phase { PhaseType = PhaseType.OverallPhase });
            NumberOfPhases = numberOfPhases;
        }

        public int NumberOfPhases
        {
            get { return phases.Count - 1; }
            set
            {
                while (phases.Count - 1 > value)
                    phases.RemoveAt(phases.Count - 1);
                while (phases.Count - 1 < value)
                    phases.Add(new Phase());
            }
        }

        public IPhase GetPhaseByID(int id) => phases[id];

        public void SetPhaseByID(int id, IPhase phase) => phases[id] = phase;

        /// <summary>The first of phases 1..n of that type, or null when the stream has none</summary>
        public IPhase GetPhaseByType(PhaseType phaseType) => phases.Skip(1).FirstOrDefault(p => p.PhaseType == phaseType);

        public object Clone()
        {
            FlowStream copy = new FlowStream(NumberOfPhases);
            for (int id = 0; id < phases.Count; id++)
                copy.phases[id].UpdatePhaseByValue(phases[id]);
            return copy;
        }
    }

    public interface IPhysicalPropertyPackage
    {
        /// <summary>Flashes phase 0's composition at pressure and temperature and sets the stream's phases</summary>
        void FlashStream(IFlowStream stream, FlashType flashType, double pressure, double temperature);
        void ReflashStreamWithSameComposition(IFlowStream stream, FlashType flashType, double pressure, double temperature);
        /// <summary>d(molar density)/dP at constant T, kmol/m3/Pa, of that phase type at phase 0's state</summary>
        double CalculateDRhoDP(IFlowStream stream, PhaseType phaseType);
        /// <summary>d(molar density)/dT at constant P, kmol/m3/K, of that phase type at phase 0's state</summary>
        double CalculateDRhoDT(IFlowStream stream, PhaseType phaseType);
        /// <summary>Ideal-gas heat capacity at constant volume, J/kg/K, at phase 0's state</summary>
        double CalculateCv(IFlowStream stream, PhaseType phaseType);
    }
}
