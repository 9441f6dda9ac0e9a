/*
 * Steps a vertical cylindrical vessel through a discharge, one time step at a time, tracking its
 * vapour and liquid holdup, temperature, pressure and liquid level. SetValveInput calls
 * ConfigureVessel to size the cylinder and, at time zero, fill the holdup from the flashed feed
 * stream; it then builds a single-phase outlet stream that is vapour or liquid depending on where
 * the liquid level sits against the valve height. For each step DoBalance runs DoMassBalance and
 * then UpdatePressure. UpdatePressure calls EnthalpyBalance for the temperature change, solves a
 * constant-volume condition for the pressure change, and then re-partitions vapour and liquid
 * through DoCompositionBalance and AdjustPhaseMoles. All of these methods share the private
 * fields, so the step deltas (deltaVapMoles, deltaLiqMoles, deltaVapLiq, deltaP, deltaT) written
 * by one call are read by the later ones. The caller sets CurrentTime, and a value of exactly zero
 * marks the initial step.
 */
using System;
using System.Linq;
using AspenTech.Hydraulics.PropertyUtilities;
using AHResources;

namespace TankModel
{
    /// <summary>
    /// This class performs the material and overall balances to find the pressure
    /// rise in a vessel whilst discharging
    /// </summary>
    public class TankHoldup
    {
        /// <summary>
        /// Time since the start of the run, set by the caller; ConfigureVessel treats exactly 0 as
        /// the first step, and the FireDuty term in CalcExtraDuty multiplies it by heatFluxC2.
        /// </summary>
        private double currentTime;
        private double vesselDiameter;
        private double vesselHeight;
        /// <summary>
        /// Cylinder volume pi r^2 H, recomputed in ConfigureVessel; the defaults D 1.0 and H 1.5
        /// give about 1.178.
        /// </summary>
        private double vesselVolume;
        /// <summary>
        /// Side wall area pi D H only, without the ends; the simple heat loss uses this area, and
        /// innerArea is set equal to it.
        /// </summary>
        private double vesselArea;
        private double vesselTopArea;
        private double vesselBottomArea;
        /// <summary>
        /// Side plus top plus bottom area; only the radiation case in CalcExtraDuty reads it.
        /// </summary>
        private double vesselTotalArea;
        /// <summary>
        /// Overall heat transfer coefficient used only by the Simple heat loss case in
        /// EnthalpyBalance.
        /// </summary>
        private double overallU;
        private double ambientTemperature;
        private double metalThk; // thickness of vessel metal
        private double insulationThk; // thickness of insulation metal
        private double metalConductivity; // thermal conductivity of vessel metal
        private double insulationConductivity; // thermal conductivity of insulation
        private double metalCp; // heat capacity of vessel metal
        private double insulationCp; // heat capacity of insulation
        private double metalDensity; // density of vessel metal
        private double insulationDensity; // density of insulation
        private double innerTemperature; // temperature at inner metal wall
        private double outerTemperature; // temperature at inner surface of insulation wall (same as outside air)
        private double middleTemperature; // temperature at inside wall of steel/outside of insulation
        /// <summary>
        /// Blended in ConfigureVessel from insideVapU and insideLiqU, weighted by the fraction of
        /// the height that is filled with liquid.
        /// </summary>
        private double insideU; // heat transfer coefficient on inside of vessel
        private double outsideU; // heat transfer coefficient on outside of vessel
        private double insideVapU; // heat transfer coefficient on the vapour side
        private double insideLiqU; // heat transfer coefficient on the liquid side
        private double vaptoLiqU; // heat transfer coefficient across the vapour/liquid interface
        /// <summary>
        /// innerArea is the bare side wall; middleArea and outerArea widen the diameter by twice
        /// the metal thickness and twice the metal plus insulation thickness.
        /// </summary>
        private double innerArea;
        private double middleArea;
        private double outerArea;

        // coefficients for the W&A equation for natural convection around pipes
        private double airC;
        /// <summary>
        /// These C and m pairs are stored and exposed through properties but are not read by any
        /// method in this class; the whole object is handed to HeatLoss.CalculateDetailedLoss.
        /// </summary>
        private double airm;
        private double vapourWallC;
        private double vapourWallm;
        private double liquidWallC;
        private double liquidWallm;
        private double vapourLiquidC;
        private double vapourLiquidm;
        /// <summary>
        /// Stored flag only; no method in this class branches on it.
        /// </summary>
        private bool autoselectCm;

        // level and volume variables
        private double liqHeight;
        private double liqVol;
        /// <summary>
        /// Reference level for the fire duties: CalcExtraDuty divides liqHeight by it, and a value
        /// of zero switches the FireDuty and FireAPI521 duties off.
        /// </summary>
        private double initLiqHeight;
        private double initLiqVol;
        private double vapVol;
        /// <summary>
        /// When true and initLiqHeight is non-zero, the two-phase first step in ConfigureVessel
        /// uses the given height instead of the equilibrium split.
        /// </summary>
        private bool isInitLiqHeightSpecified;
 


        // ESDV / Emergency pressure relief valve position
        // NOTE: both an isolation valve and a pressure safety relief valve are modelled the same.
        // It is just that the pressure relief valve opens on attaining a certain pressure.
        private double posValve;

        // general vessel properties
        private double vesselPressure; // system calculated
        private double vesselTemperature; // system calculated
        private double vesselTotalMoles; //system calculated
        private double vesselVapMoles;
        private double vesselLiqMoles;
        private double vesselVapMass;  //system calculated
        private double vesselLiqMass;
        /// <summary>
        /// Mole changes over the current step, negative for outflow; DoMassBalance overwrites only
        /// the delta of the phase that is flowing out, and AdjustPhaseMoles adds the interphase
        /// transfer on top.
        /// </summary>
        private double deltaVapMoles;
        private double deltaLiqMoles;
        /// <summary>
        /// Mass moved from liquid to vapour by the last AdjustPhaseMoles call; positive means the
        /// vapour gained mass.
        /// </summary>
        private double deltaVapLiq;
        /// <summary>
        /// Temperature and pressure change of the last step; DoCompositionBalance subtracts them
        /// from the current values to recover the start-of-step conditions.
        /// </summary>
        private double deltaT;
        private double deltaP;
        private double vesselVapRho;
        private double vesselLiqRho;
        private double vesselVapMW;
        private double vesselLiqMW;
        private double vesselTotalMass;
        private double vesselDensity; // system calculated
        /// <summary>
        /// Phase count recorded when ConfigureVessel runs; UpdatePressure and DoCompositionBalance
        /// branch on it even if the stream has since flashed to a different count.
        /// </summary>
        private int tankNumberofPhases; // system calculated
        /// <summary>
        /// Coefficients for the extra heat duty; what each one means depends on the OperatingMode
        /// chosen in CalcExtraDuty.
        /// </summary>
        private double heatFluxC1;
        private double heatFluxC2;
        private double heatFluxC3;
        private double heatFluxC4;
        private double heatFluxC5;
        private double vesselEmissivity;
        private double flameEmissivity;
        private double flameTemperature;

        /// <summary>
        /// The holdup construction
        /// </summary>

        public TankHoldup()
        {
            // Loads every field with defaults so the object can be used before any setter is
            // called.
            InitializeVessel();
        }

        public double CurrentTime
        {
            get { return currentTime; }
            set { currentTime = value; }
        }

        public double VesselDiameter
        {
            get { return vesselDiameter; }
            set
            {
                vesselDiameter = value;
            }
        }

        public double VesselHeight
        {
            get { return vesselHeight; }
            set
            {
                vesselHeight = value;
            }
        }

        public double LiqVol
        {
            get { return liqVol; }
            set { liqVol = value; }
        }

        public double VapVol
        {
            get { return vapVol; }
            set { vapVol = value;}
        }

        public double LiqHeight
        {
            get { return liqHeight; }
            set { liqHeight = value; }
        }

        public double InitLiqHeight
        {
            get { return initLiqHeight; }
            set
            {
                initLiqHeight = value;
            }
        }

        public double InitLiqVol
        {
            get { return initLiqVol; }
            set { initLiqVol = value; }
        }

        public bool IsInitLiqHeightSpecified
        {
            get { return isInitLiqHeightSpecified; }
            set { isInitLiqHeightSpecified = value; }
        }

        public double VesselEmissivity
        {
            get { return vesselEmissivity;}
            set { vesselEmissivity = value;}
        }

        public double FlameEmissivity
        {
            get { return flameEmissivity;}
            set { flameEmissivity = value;}
        }

        public double FlameTemperature
        {
            get { return flameTemperature;}
            set { flameTemperature = value;}
        }

        public double HeatFluxC1
        {
            get { return heatFluxC1; }
            set { heatFluxC1 = value; }
        }

        public double HeatFluxC2
        {
            get { return heatFluxC2; }
            set { heatFluxC2 = value; }
        }

        public double HeatFluxC3
        {
            get { return heatFluxC3; }
            set { heatFluxC3 = value; }
        }


        public double HeatFluxC4
        {
            get { return heatFluxC4; }
            set { heatFluxC4 = value; }
        }

        public double HeatFluxC5
        {
            get { return heatFluxC5; }
            set { heatFluxC5 = value; }
        }


        /// <summary>
        /// ConfigureVessel and SetValveInput overwrite this with vesselHeight, so a value set here
        /// only lasts until the next of those calls.
        /// </summary>
        public double PosValve
        {
            get { return posValve; }
            set
            {
                posValve = value;
            }
        }

        /// <summary>
        /// ConfigureVessel recomputes the volume and the areas below from the diameter and height,
        /// so values set through these properties are replaced.
        /// </summary>
        public double VesselVolume
        {
            get { return vesselVolume; }
            set
            {
                vesselVolume = value;
            }
        }

        public double VesselArea
        {
            get { return vesselArea; }
            set
            {
                vesselArea = value;
            }
        }

        public double VesselTopArea
        {
            get { return vesselTopArea; }
            set
            {
                vesselTopArea = value;

            }
        }

        public double VesselBottomArea
        {
            get { return vesselBottomArea; }
            set
            {
                vesselBottomArea = value;
            }
        }

        public double VesselTotalArea
        {
            get { return vesselTotalArea; }
            set
            {
                vesselTotalArea = value;
            }
        }

        public double InnerArea
        {
            get { return innerArea; }
            set { innerArea = value; }
        }

        public double MiddleArea
        {
            get { return middleArea; }
            set { middleArea = value; }
        }

        public double OuterArea
        {
            get { return outerArea; }
            set { outerArea = value; }
        }

        /// <summary>
        /// Wetted side-wall area for the initial liquid height, pi D h0 with the bottom excluded;
        /// for example D 1.0 and h0 0.5 give about 1.571.
        /// </summary>
        public double InitWettedArea()
        {
            try
            {
                // A height above the vessel is rejected; the catch below wraps that exception, and
                // any other, in a general Exception and keeps the original as its inner exception.
                if (initLiqHeight > vesselHeight)
                {
                    throw new ArgumentOutOfRangeException(string.Format(Resources.InitialLiquidHeightTooLarge, initLiqHeight.ToString()));
                }
                double wettedArea = Math.PI * vesselDiameter * initLiqHeight;
                return wettedArea;
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.WettedAreaCalcFailed, ex);
            }
        }

        public double VesselPressure
        {
            get { return vesselPressure; }
            set
            {
                vesselPressure = value;
            }
        }

        public double VesselTemperature
        {
            get { return vesselTemperature; }
            set
            {
                vesselTemperature = value;
            }
        }

        public double OverallU
        {
            get { return overallU; }
            set
            {
                overallU = value;
            }
        }

        public double AmbientTemperature
        {
            get { return ambientTemperature; }
            set { ambientTemperature = value; }
        }

        public double VesselTotalMass
        {
            get { return vesselTotalMass; }
            set { vesselTotalMass = value; }
        }

        public double VesselVapMass
        {
            get { return vesselVapMass; }
            set { vesselVapMass = value; }
        }

        public double VesselLiqMass
        {
            get { return vesselLiqMass; }
            set { vesselLiqMass = value; }
        }

        public double VesselVapMoles
        {
            get { return vesselVapMoles; }
            set { vesselVapMoles = value; }
        }

        public double VesselLiqMoles
        {
            get { return vesselLiqMoles; }
            set { vesselLiqMoles = value; }
        }

        public double VesselTotalMoles
        {
            get { return vesselTotalMoles; }
            set { vesselTotalMoles = value; }
        }
        
        public double DeltaVapMoles
        {
            get { return deltaVapMoles; }
            set { deltaVapMoles = value;}
        }

        public double DeltaLiqMoles
        {
            get { return deltaLiqMoles; }
            set { deltaLiqMoles = value;}
        }
        public double DeltaVapLiq
        {
            get { return deltaVapLiq; }
            set { deltaVapLiq = value; }
        }

        public double DeltaP
        {
            get { return deltaP; }
            set { deltaP = value; }
        }

        public double DeltaT
        {
            get { return deltaT; }
            set { deltaT = value;  }
        }
 
        public double VesselVapRho
        {
            get { return vesselVapRho; }
            set { vesselVapRho = value; }
        }

        public double VesselLiqRho
        {
            get { return vesselLiqRho; }
            set { vesselLiqRho = value; }
        }

        public double VesselVapMW
        {
            get { return vesselVapMW; }
            set { vesselVapMW = value; }
        }

        public double VesselLiqMW
        {
            get { return vesselLiqMW; }
            set { vesselLiqMW = value; }
        }


        public double VesselDensity
        {
            get { return vesselDensity; }
            set { vesselDensity = value; }
        }

        /// <summary>
        /// Set by ConfigureVessel from the flashed stream; the setter lets a caller override which
        /// branch DoCompositionBalance takes.
        /// </summary>
        public int TankNumberofPhases
        {
            get { return tankNumberofPhases; }
            set { tankNumberofPhases = value; }
        }

        public double MetalThk
        {
            get { return metalThk; }
            set { metalThk = value;}
        }

        public double InsulationThk
        {
            get { return insulationThk; }
            set { insulationThk = value; }
        }

        public double MetalConductivity
        {
            get { return metalConductivity; }
            set { metalConductivity = value; }
        }

        public double InsulationConductivity
        {
            get { return insulationConductivity; }
            set { insulationConductivity = value; }
        }

        public double MetalCp
        {
            get { return metalCp; }
            set { metalCp = value; }
        }

        public double InsulationCp
        {
            get { return insulationCp; }
            set { insulationCp = value; }
        }

        public double MetalDensity
        {
            get { return metalDensity; }
            set { metalDensity = value; }
        }

        public double InsulationDensity
        {
            get { return insulationDensity; }
            set { insulationDensity = value; }
        }

        public double InnerTemperature
        {
            get { return innerTemperature; }
            set {innerTemperature = value;}
        }

        public double OuterTemperature
        {
            get { return outerTemperature; }
            set { outerTemperature = value; }
        }

        public double MiddleTemperature
        {
            get { return middleTemperature; }
            set { middleTemperature = value; }
        }

        public double OutsideU
        {
            get { return outsideU; }
            set { outsideU = value; }
        }

        public double InsideU
        { 
            get {return insideU;}
            set {insideU=value;}
        }

        public double InsideVapU
        {
            get { return insideVapU; }
            set { insideVapU = value; }
        }

        public double InsideLiqU
        {
            get { return insideLiqU; }
            set { insideLiqU = value; }
        }

        public double VaptoLiqU
        {
            get { return vaptoLiqU; }
            set { vaptoLiqU = value; }
        }

        public double Airm
        {
            get { return airm; }
            set { airm = value; }
        }

        public double AirC
        {
            get { return airC; }
            set { airC = value; }
        }

        public double VapourWallm
        {
            get { return vapourWallm; }
            set { vapourWallm = value;}
        }

        public double VapourWallC
        {
            get { return vapourWallC; }
            set { vapourWallC = value; }
        }
        public double LiquidWallm
        {
            get { return liquidWallm; }
            set { liquidWallm = value; }
        }

        public double LiquidWallC
        {
            get { return liquidWallC; }
            set { liquidWallC = value; }
        }

        public double VapourLiquidm
        {
            get { return vapourLiquidm; }
            set { vapourLiquidm = value; }
        }

        public double VapourLiquidC
        {
            get { return vapourLiquidC; }
            set { vapourLiquidC = value; }
        }

        public bool AutoSelectCm
        {
            get { return autoselectCm; }
            set { autoselectCm = value; }
        }


        /// <summary>
        /// Initialize the vessel
        /// </summary>
        public void InitializeVessel()
        {
            // Resets geometry, holdup, thermal and heat-transfer settings to defaults;
            // ConfigureVessel must still run before a balance because the volume and areas stay at
            // zero until then.
            currentTime = 0;
            vesselDiameter = 1.0;
            vesselHeight = 1.5;
            // The valve sits at the top, so liqHeight < posValve holds and outflow is treated as
            // vapour until the vessel is full of liquid.
            posValve = vesselHeight;
            // The starting temperature equals ambientTemperature, so the Simple heat loss begins
            // from a zero temperature difference.
            vesselPressure = 100000.0;
            vesselTemperature = 298.15;
            insulationThk = 0.03;
            metalThk = 0.03;
            insulationConductivity = 0.15;
            metalConductivity = 45;
            metalCp = 473; //473 J/kg/K
            insulationCp= 820;
            metalDensity = 7801;
            insulationDensity = 520;
            liqHeight = 0;
            initLiqHeight = 0;
            initLiqVol = 0;
            liqVol = 0;
            isInitLiqHeightSpecified = false;
            vapVol = 0;
            // All five fire-duty coefficients start at zero, so FireDuty produces no heat until
            // they are set.
            heatFluxC1 = 0;
            heatFluxC2 = 0;
            heatFluxC3 = 0;
            heatFluxC4 = 0;
            heatFluxC5 = 0;
            flameEmissivity = 0.5;
            vesselEmissivity = 0.3;
            // Evaluates to 1273.15 and is used only in the radiation duty of CalcExtraDuty.
            flameTemperature = 1373.15 - 100.0;
            vesselTotalMass = 0;
            vesselTotalMoles = 0;
            vesselVapMass = 0;
            vesselVapMoles = 0;
            vesselLiqMoles = 0;
            vesselLiqMass = 0;
            deltaVapMoles = 0;
            deltaLiqMoles = 0;
            deltaVapLiq = 0;
            deltaP = 0;
            deltaT = 0;
            vesselVapRho = 0;
            vesselLiqRho = 0;
            vesselVapMW = 0;
            vesselLiqRho = 0;
            ambientTemperature = 298.15;
            overallU = 10;
            insideVapU = 200;
            insideLiqU = 200;
            insideU = 200;
            outsideU = 10;
            vaptoLiqU = 5.0;
            // The wall temperatures start at the fluid and ambient values, the same values the
            // Simple heat loss case assigns on every step.
            innerTemperature = vesselTemperature;
            outerTemperature = ambientTemperature;
            middleTemperature = outerTemperature;
            // Default C and m pairs for the natural convection correlation on the air side, the
            // vapour-wall and liquid-wall sides, and the vapour-liquid interface.
            airC = 1.42;
            airm= 0.25;
            vapourWallC= 0.775;
            vapourWallm= 0.21;
            liquidWallC= 0.775;
            liquidWallm = 0.21;
            vapourLiquidC = 0.54;
            vapourLiquidm=0.25;
            autoselectCm = false;
        }

        /// <summary>
        /// Derives the geometry, flashes the stream at its own conditions and, at time zero, loads
        /// the holdup for one or two phases. Later calls change the holdup only in the two-phase
        /// case, where the masses are recomputed from the current volumes. Any other phase count
        /// leaves the holdup unchanged.
        /// </summary>
        public void ConfigureVessel(IFlowStream myStream, IPhysicalPropertyPackage myPPP)
        {
            // local variables
            double inputVapRho;
            double inputLiqRho;

            // With D 1.0 and H 1.5: volume about 1.178, side area 4.712, each end 0.785, total
            // area about 6.283.
            vesselVolume = Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0) * vesselHeight;
            vesselArea = Math.PI * vesselDiameter * vesselHeight;
            vesselTopArea = Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0);
            vesselBottomArea = Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0);
            vesselTotalArea = vesselArea + vesselTopArea + vesselBottomArea;
            posValve = vesselHeight;
            innerArea = vesselArea;
            // With the default 0.03 thicknesses, the outer diameter is 1.12, giving about 5.278,
            // and the middle diameter is 1.06, giving about 4.995.
            outerArea = Math.PI * (vesselDiameter + 2 * (metalThk + insulationThk)) * vesselHeight;
            middleArea = Math.PI * (vesselDiameter + 2 * (metalThk)) * vesselHeight;
            // Clears the step deltas so the first balance after configuration starts without any
            // transfer from an earlier run.
            deltaVapMoles = 0;
            deltaLiqMoles = 0;
            deltaVapLiq = 0;
            inputVapRho = 0.0;
            inputLiqRho = 0.0;
            deltaP = 0;
            deltaT = 0;
            // Phase 0 holds the stream's overall conditions; flashing at them fills in the
            // individual phases that the switch below reads.
            double tempPressure = myStream.GetPhaseByID(0).Pressure.Value;
            
            double tempTemperature = myStream.GetPhaseByID(0).Temperature.Value;
            myPPP.FlashStream(myStream,
                                FlashType.TemperaturePressure,
                                tempPressure,
                                tempTemperature);

             int numberOfPhases = myStream.NumberOfPhases;
            // The phase count after the flash decides how the vessel is filled; a count other than
            // 1 or 2 skips the holdup setup and only updates insideU.
            switch (numberOfPhases)
            {
             case (1): // this is for single phase inlet stream
                {
                    //if inlet stream is vapour phase only
                    if ((myStream.GetPhaseByID(1).PhaseType == PhaseType.VapourPhase))
                    {
                        // Holdup is set only on the first step; on later single-phase calls it
                        // keeps the values left by the balances.
                        if (currentTime == 0)
                        {
                            initLiqHeight = 0;
                            liqHeight = 0;
                            // Marked as specified with a zero height, so the FireDuty and
                            // FireAPI521 duties stay at zero for a vapour-only vessel.
                            isInitLiqHeightSpecified = true;
                            InitLiqVol = 0;
                            liqVol = 0;
                            vapVol = vesselVolume;
                            vesselDensity = myStream.GetPhaseByType(PhaseType.VapourPhase).Density.Value;
                            vesselVapRho = myStream.GetPhaseByType(PhaseType.VapourPhase).Density.Value;
                            vesselVapMW = myStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
                            vesselLiqRho = 0;
                            vesselLiqMW = 0;
                            // Mass is density times the full volume, for example 1.2 × 1.178 ≈
                            // 1.414, and moles divide that mass by the vapour molecular weight.
                            vesselTotalMass = vesselDensity * vesselVolume;
                            vesselVapMass = vesselTotalMass;
                            vesselLiqMass = 0;
                            vesselTotalMoles = vesselTotalMass / myStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
                            vesselVapMoles = vesselTotalMoles;
                            vesselLiqMoles = 0;
                        }
                    }
                    //Inlet stream is Liquid phase only
                    else
                    {

                           // A liquid-only feed fills the vessel to the top; liqHeight then equals
                           // posValve, so the outlet is treated as liquid.
                           if (currentTime == 0)
                           {
                               initLiqHeight = vesselHeight;
                               isInitLiqHeightSpecified = true;
                               liqHeight = vesselHeight;
                               liqVol = vesselVolume;
                               vapVol = 0;
                               vesselDensity = myStream.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;
                               vesselLiqRho = myStream.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;
                               vesselLiqMW = myStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
                               vesselVapRho = 0;
                               vesselVapMW = 0;
                               vesselTotalMass = vesselDensity * vesselVolume;
                               vesselLiqMass = vesselTotalMass;
                               vesselVapMass = 0;
                               vesselTotalMoles = vesselTotalMass / myStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
                               vesselLiqMoles = vesselTotalMoles;
                               vesselVapMoles = 0;
                           }
                    }
                    break;
                }
             case (2):
                {
                    //Inlet stream is two phase mixture

                    //calculate the phase volumes from the inlet
                    inputVapRho = myStream.GetPhaseByType(PhaseType.VapourPhase).Density.Value;
                    double inputVapMW = myStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
                    vesselVapRho = inputVapRho;
                    vesselVapMW = inputVapMW;
                    inputLiqRho = myStream.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;
                    double inputLiqMW = myStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
                    vesselLiqRho = inputLiqRho;
                    vesselLiqMW = inputLiqMW;

                    //if first time step, calculate the phase volumes from the inlet
                    if (currentTime == 0)
                    {
                        // Uses the given level to split the cylinder; for D 1.0 and h 0.5, liqVol
                        // is about 0.393 and vapVol about 0.785 in a 1.178 vessel.
                        if (IsInitLiqHeightSpecified && (initLiqHeight != 0))
                        {
                            deltaVapLiq = 0;
                            liqHeight = initLiqHeight;
                            liqVol = Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0) * liqHeight;
                            vapVol = vesselVolume - liqVol;
                            vesselVapMass = vapVol * inputVapRho;
                            vesselLiqMass = liqVol * inputLiqRho;
                            vesselTotalMass = vesselVapMass + vesselLiqMass;
                            vesselVapMoles = vesselVapMass / inputVapMW;
                            vesselLiqMoles = vesselLiqMass / inputLiqMW;
                            vesselTotalMoles = vesselVapMoles + vesselLiqMoles;
                        }
                        else
                        {
                            // Without a usable given height, the level comes from the flash's
                            // molar vapour fraction.
                            deltaVapLiq = 0;
                            CalcPhaseVolumesfromEqbm(myStream);
                        }
                    }
                    // Later steps keep the phase volumes from AdjustPhaseMoles and recompute the
                    // masses with the new densities, so the masses follow any density change.
                    if (currentTime > 0)
                    {
                        vesselVapMass = vapVol * inputVapRho;
                        vesselLiqMass = liqVol * inputLiqRho;
                        vesselTotalMass = vesselVapMass + vesselLiqMass;
                        vesselVapMoles = vesselVapMass / inputVapMW;
                        vesselLiqMoles = vesselLiqMass / inputLiqMW;
                        vesselTotalMoles = vesselVapMoles + vesselLiqMoles;
                    }
                    break;
                }
            }

            // insideU is the inside heat transfer coefficient given the liqheight
 
            double vesselFilledFraction = liqHeight / vesselHeight;

            insideU = (1-vesselFilledFraction) * insideVapU + vesselFilledFraction * insideLiqU;

            // Recorded for UpdatePressure and DoCompositionBalance, which use it to choose the
            // two-phase path.
            tankNumberofPhases = myStream.NumberOfPhases;
        }


        /// <summary>
        /// Finds the phase volumes from the mixture tank equilibrium
        /// </summary>
        public void CalcPhaseVolumesfromEqbm(IFlowStream myStream)
        {
                // Local variables
                double inputVapRho;
                double inputLiqRho;
                double inputVapMW;
                double inputLiqMW;

                if (myStream.NumberOfPhases == 2)
                {
                    
                // β is read from the overall phase 0.
                double molarVapFrac = myStream.GetPhaseByID(0).MolarVapourFraction.Value;

                //calculate the phase volumes from the inlet
                inputVapRho = myStream.GetPhaseByType(PhaseType.VapourPhase).Density.Value;
                inputVapMW = myStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
                vesselVapRho = inputVapRho;
                vesselVapMW = inputVapMW;
                inputLiqRho = myStream.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;
                inputLiqMW = myStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
                vesselLiqRho = inputLiqRho;
                vesselLiqMW = inputLiqMW;


                {
                    // Both volumes are multiplied by ρl·ρv; for example β 0.5, ρv 10, ρl 500,
                    // equal MW 50 and H 1.5 give 375 / 12750 ≈ 0.0294.
                    double numerator = vesselHeight * inputVapRho * inputLiqMW * (1.0 - molarVapFrac);
                    double denominator = inputVapRho * inputLiqMW * (1.0 - molarVapFrac) + inputLiqRho * inputVapMW * molarVapFrac;
                    initLiqHeight = numerator / denominator;
                }
                // The level, both volumes, masses and moles are all rebuilt from the new height,
                // so no earlier holdup survives this call.
                liqHeight = initLiqHeight;
                liqVol = Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0) * liqHeight;
                vapVol = vesselVolume - liqVol;
                vesselVapMass = vapVol * inputVapRho;
                vesselLiqMass = liqVol * inputLiqRho;
                vesselVapMoles = vesselVapMass / inputVapMW;
                vesselLiqMoles = vesselLiqMass / inputLiqMW;
                // The totals are recomputed from volumes and densities, which gives the same
                // values as summing the phase masses and moles above.
                vesselTotalMass = vapVol * inputVapRho + liqVol * inputLiqRho;
                vesselTotalMoles = vapVol * inputVapRho / inputVapMW + liqVol * inputLiqRho / inputLiqMW;
                }

                }

        /// <summary>
        /// ValveInput sets the inlet stream to the valve as either liquid or vapour depending
        /// upon the current vessel liquid height and the valve position.
        /// </summary>
        /// <param name="myStream"></param>
        /// <param name="myPPP"></param>
        /// <returns></returns>
        public IFlowStream SetValveInput(IFlowStream myStream,
                            IPhysicalPropertyPackage myPPP)
        {
            // work out the size of the tank, liquid volume etc
            ConfigureVessel(myStream, myPPP);

            IFlowStream tempStream = (IFlowStream)((ICloneable)myStream).Clone();

            // These locals hide the fields of the same name, so the vessel's stored pressure and
            // temperature are not changed here.
            double vesselPressure = tempStream.GetPhaseByID(0).Pressure.Value;
            double vesselTemperature = tempStream.GetPhaseByID(0).Temperature.Value;

            // we need to flash the inlet stream
            myPPP.FlashStream(tempStream,
                                FlashType.TemperaturePressure,
                                vesselPressure,
                                vesselTemperature);

            // With the valve at the top, liquid is withdrawn only when the level has reached the
            // full height, as in the liquid-only setup.
            posValve = vesselHeight;

            if (liqHeight < posValve)
            {
                // valve is above the liquid level, so we have vapour flowing out
                IFlowStream outStream = new FlowStream(1);
                
                IPhase phase = tempStream.GetPhaseByType(PhaseType.VapourPhase);
                IPhase tempPhase = outStream.GetPhaseByID(0);
                outStream.SetPhaseByID(1, phase);

                // Phase 0 takes the flowing phase's values and is marked as overall, so later
                // reads of phase 0, such as the outlet Cp in EnthalpyBalance, see this phase.
                tempPhase.UpdatePhaseByValue(phase);

                // set the phase type to be vapour
                tempPhase.MolarVapourFraction.Value = 1.0;
                tempPhase.PhaseType = PhaseType.OverallPhase;
                // The mass fraction is set to 1 because the selected phase is the only one in the
                // outlet stream.
                outStream.GetPhaseByID(1).MassFraction.Value = 1.0;

                return outStream;
            }
            else
            {
                // valve is below the liquid level so we have liquid flowing out
                IFlowStream outStream = new FlowStream(1);
                IPhase phase = tempStream.GetPhaseByType(PhaseType.LiquidPhase);
                IPhase tempPhase = outStream.GetPhaseByID(0);
                outStream.SetPhaseByID(1, phase);

                tempPhase.UpdatePhaseByValue(phase);
                // The liquid outlet mirrors the vapour branch, with the vapour fraction forced to
                // zero.
                tempPhase.MolarVapourFraction.Value = 0.0;
                tempPhase.PhaseType = PhaseType.OverallPhase;
                outStream.GetPhaseByID(1).MassFraction.Value = 1.0;

                return outStream;
            }
        }


        /// <summary>
        /// This is the main function that calculates a balance
        /// over a time period tstep
        /// </summary>
        /// <param name="myStream"></param>
        /// <param name="tstep"></param>
        public void DoBalance(IFlowStream myStream, 
                                IPhysicalPropertyPackage myPPP,
                                IFlowStream outStream, double tstep, double massFlow, HLCalcuationType HL, 
                                DetailedUType Uoption, OperatingMode OP)
        {
            myPPP.FlashStream(myStream,
                               FlashType.TemperaturePressure,
                               vesselPressure,
                               vesselTemperature);
            // Do the mass balance to find the moles in the tank
            DoMassBalance(myStream, myPPP, outStream, tstep, massFlow);

            // Do the pressure balance to find the pressure in the tank
            vesselPressure = UpdatePressure(myStream, myPPP, outStream, tstep, massFlow, HL, Uoption, OP);
        }

        /// <summary>
        /// This function updates only the moles in the tank using the mass balance
        /// The method uses the outputStream mass flowrate to calculate the discharge rate.
        /// Only the moles in the tank are updated.
        /// The system then executes the remaining functions; DoCompositionBalance, UpdatePressure and EnthalpyBalance
        /// to perform a full mass, energy, and overall balance.
        /// </summary>
        /// <param name="myStream"></param>
        /// <param name="tstep"></param>
        public void DoMassBalance(IFlowStream myStream, 
                                            IPhysicalPropertyPackage myPPP,
                                            IFlowStream outStream, double tstep, double massFlow)
        {
            // create a clone of myStream and take the vessel temperature and pressure from it
            IFlowStream tempStream = (IFlowStream)((ICloneable)myStream).Clone();
            
            double deltaMass = tstep * massFlow;

            // The stream was flashed at the stored values in DoBalance, so these normally
            // reproduce the stored pressure and temperature.
            vesselPressure = tempStream.GetPhaseByID(0).Pressure.Value;
            vesselTemperature = tempStream.GetPhaseByID(0).Temperature.Value;

            //If the valve is above the liquid line then it is only vapour flowing out of the tank
            //In that case the vapour quantity changes, but the composition remains unchanged
            if (liqHeight < posValve)
            {
                // Vapour outflow changes only the vapour mass, vapour moles and mean density; the
                // level and the phase volumes are left for AdjustPhaseMoles to correct.
                vesselTotalMass = vesselTotalMass - deltaMass;
                deltaVapMoles = (-deltaMass) / tempStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
                vesselVapMoles = vesselVapMoles + deltaVapMoles;
                vesselVapMass = vesselVapMass - deltaMass;
                vesselDensity = vesselTotalMass / vesselVolume;
            }
            else
            {  
            //If the valve is below the liquid line then it is only liquid flowing out of the tank
            //In that case the vapour quantity remain unchanged, but the liquid quantity and level change
                vesselTotalMass = vesselTotalMass - deltaMass;
                // Liquid outflow reduces the liquid holdup and leaves deltaVapMoles as it was.
                deltaLiqMoles = (-deltaMass) / tempStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
                vesselLiqMoles = vesselLiqMoles + deltaLiqMoles;
                vesselLiqMass = vesselLiqMass - deltaMass;
                vesselDensity = vesselTotalMass / vesselVolume;
                // The clone is flashed to get the current liquid density, which turns the removed
                // mass into a volume and then into a level drop.
                myPPP.FlashStream(tempStream, FlashType.TemperaturePressure, vesselPressure, vesselTemperature);
                IPhase currentPhase = tempStream.GetPhaseByType(PhaseType.LiquidPhase);
                double currentDensity = currentPhase.Density.Value;
                double liqFlow = deltaMass / currentDensity;
                double crossSectionalArea = (Math.PI * Math.Pow(vesselDiameter / 2, 2));
                // For example 1 of mass at density 800 is 0.00125 in volume, and over a 0.785
                // cross-section the level drops by about 0.0016; liqVol itself is not changed
                // here.
                double dv = liqFlow / crossSectionalArea;
                liqHeight = liqHeight - dv;
            }
        }

        /// <summary>
        /// This function adjusts the composition according to the flow in and out
        /// For single phase in the tank, no adjustment is required
        /// For two phase in the tank, the phase region is modified according to the
        /// change in composition.  A new set of phases is then acquired by flash and
        /// new quantities are calculated
        /// </summary>
        /// <param name="myStream"></param>
        public void DoCompositionBalance(IFlowStream myStream, IPhysicalPropertyPackage myPPP)
        {
            // first of all we need to check the phase quantities
            if (tankNumberofPhases == 1)
            {
                AdjustPhaseMoles(myStream, myPPP);
                return;
            }
            // update the tank mixture according to the 
            // end composition of the tank stream
            myPPP.FlashStream(myStream,
                                        FlashType.TemperaturePressure,
                                        vesselPressure,
                                        vesselTemperature);

            

            double[] beforeVapComposition;
            double[] beforeLiqComposition;           
            // Read after UpdatePressure has already stored the new pressure and temperature, so
            // subtracting deltaP and deltaT below gives the conditions at the start of the step.
            double upstreamPressure = vesselPressure;
            double upstreamTemperature = vesselTemperature;

            // we need to flash the stream to the upstream conditions 
            IFlowStream upStreamStream = (IFlowStream)((ICloneable)myStream).Clone();
            upStreamStream.GetPhaseByID(0).Pressure.Value = upstreamPressure - deltaP;
            upStreamStream.GetPhaseByID(0).Temperature.Value = upstreamTemperature - deltaT;
            myPPP.FlashStream(upStreamStream, FlashType.TemperaturePressure, upstreamPressure - deltaP, upstreamTemperature - deltaT);

           int nc = myStream.GetPhaseByID(0).NumberOfCompounds;
            beforeVapComposition = new double[nc];
            beforeLiqComposition = new double[nc];
            // Assumes the upstream flash still gives both a vapour and a liquid phase.
            for (int i = 0; i < nc; i++)
            {
                // store the composition in the tank (vapour phase) before the change
                beforeVapComposition[i] = ((IRealValue)upStreamStream.GetPhaseByType(PhaseType.VapourPhase).ComponentMoleFractions[i]).Value;
                beforeLiqComposition[i] = ((IRealValue)upStreamStream.GetPhaseByType(PhaseType.LiquidPhase).ComponentMoleFractions[i]).Value;
                // Mole-weighted mix of the two phases; for example vapour fraction 0.8 with 10
                // moles and liquid 0.2 with 30 moles, over 40 total, gives (8 + 6)/40 = 0.35.
                double combinedLiqVapMoleFraction = ((beforeVapComposition[i] * vesselVapMoles + beforeLiqComposition[i] * vesselLiqMoles)/VesselTotalMoles);
                    ((IRealValue)myStream.GetPhaseByID(0).ComponentMoleFractions[i]).Value = combinedLiqVapMoleFraction;
            }
            // normalise the stream composition
            myStream.GetPhaseByID(0).ComponentMoleFractions.Normalise();

            // Flash the stream at the new composition
            
            myPPP.FlashStream(myStream,
                                FlashType.TemperaturePressure,
                                upstreamPressure,
                                upstreamTemperature);
            // Adjust the phase moles according to the tank stream composition
            if (myStream.NumberOfPhases == 2)
            {
                // AdjustPhaseMoles is called only if the reflash still gives two phases.
                AdjustPhaseMoles(myStream, myPPP);
            }     
        }

        /// <summary>
        /// This function updates the pressure and temperature according to the
        /// mass flow from the tank.  The methodology used here is derived from the paper
        /// 'DYNAMIC SIMULATION OF PROCESS VESSEL DEPRESSURISATION'
        /// </summary>
        /// <param name="myStream"></param>
        /// <param name="tstep"></param>
        public double UpdatePressure(IFlowStream myStream, IPhysicalPropertyPackage myPPP, IFlowStream outStream, 
                                                        double tstep, double massFlow, HLCalcuationType HL, DetailedUType Uoption, OperatingMode op)
        {
            // declare local variables
            double thermTerm1 = 0;
            double thermTerm2 = 0;
            double thermTerm3 = 0;

            double totalVolume = 0;

            double phaseMoles = 0;

            // The stored pressure and temperature are the start-of-step values, because
            // EnthalpyBalance has not yet updated the temperature.
            double upstreamPressure = vesselPressure;
            double upstreamTemperature = vesselTemperature;

            // calculate DeltaT And DeltaP
            IFlowStream upStreamStream = (IFlowStream)((ICloneable)myStream).Clone();

            // flash the stream to the upstream conditions
            upstreamPressure = vesselPressure;
            upstreamTemperature = vesselTemperature;
            upStreamStream.GetPhaseByID(0).Temperature.Value = upstreamPressure;
            upStreamStream.GetPhaseByID(0).Pressure.Value = upstreamTemperature;
            // Reflashing at the start conditions with the composition unchanged gives the phases
            // whose derivatives are used below.
            myPPP.ReflashStreamWithSameComposition(upStreamStream, FlashType.TemperaturePressure, upstreamPressure, upstreamTemperature);
            double nPhases = upStreamStream.NumberOfPhases;

            // EnthalpyBalance runs first because thermTerm2 needs ΔT; it also stores the new
            // vesselTemperature that the final flash uses. The local deltaT hides the field.
            double deltaT = EnthalpyBalance(myStream, myPPP, outStream, tstep, massFlow, HL, Uoption, op);
            this.deltaT = deltaT;

            // Phase IDs 1 to nPhases are the individual phases; ID 0 is the overall phase.
            for (int j = 1; j < (nPhases + 1); j++)
            {
                double deltaPhaseMoles;

                // Each phase is wrapped in its own one-phase stream so the density derivatives are
                // taken for that phase alone.
                IFlowStream tempPhaseStream = new FlowStream(1);
                IPhase upstreamPhase = upStreamStream.GetPhaseByID(j);
                IPhase tempPhase = tempPhaseStream.GetPhaseByID(0);

                tempPhaseStream.SetPhaseByID(1, upstreamPhase);
                tempPhase.UpdatePhaseByValue(upstreamPhase);

                if (upstreamPhase.PhaseType == PhaseType.VapourPhase)
                {
                    tempPhase.MolarVapourFraction.Value = 1.0;
                }
                else
                {
                    tempPhase.MolarVapourFraction.Value = 0.0;
                }
                tempPhase.PhaseType = PhaseType.OverallPhase;

                PhaseType phaseType = tempPhaseStream.GetPhaseByID(1).PhaseType;

                double density = tempPhaseStream.GetPhaseByID(1).Density.Value;
                double mw = tempPhaseStream.GetPhaseByID(1).MolecularWeight.Value;

                if (tempPhaseStream.GetPhaseByID(1).PhaseType == PhaseType.VapourPhase)
                {
                    // vesselVapMoles already includes this step's change, so subtracting
                    // deltaVapMoles gives the start value; the liquid uses vesselLiqMoles as it
                    // stands.
                    phaseMoles = vesselVapMoles - deltaVapMoles;
                    // deltaVapLiq is a mass, so dividing by the phase molecular weight turns it
                    // into moles gained by the vapour and lost by the liquid.
                    deltaPhaseMoles = deltaVapMoles + (deltaVapLiq / mw);
                }
                else
                {
                    phaseMoles = vesselLiqMoles;
                    deltaPhaseMoles = deltaLiqMoles - (deltaVapLiq / mw);
                }


                // find the phase densities, dP and dT vars
                double dRhoDP = myPPP.CalculateDRhoDP(tempPhaseStream, phaseType);
                double dRhoDT = myPPP.CalculateDRhoDT(tempPhaseStream, phaseType);

                //convert density from mass density to molar density
                density = density / mw;
                double rho2 = (density * density);



                if (upStreamStream.GetPhaseByID(j).PhaseType == PhaseType.VapourPhase)
                {
                    totalVolume = totalVolume + vapVol;
                }
                else if (upStreamStream.GetPhaseByID(j).PhaseType == PhaseType.LiquidPhase)
                {
                    totalVolume = totalVolume + liqVol;
                }
                // calculate the dRho / density bit (first bit)
                thermTerm1 = thermTerm1 + ((deltaPhaseMoles) / density);

                // calculate the dP/dT bit
                thermTerm2 = thermTerm2 + ((- (phaseMoles + 2 * deltaPhaseMoles) * dRhoDT * deltaT) / rho2);

                // calculate the dP/dRho bit
                thermTerm3 = thermTerm3 + (((phaseMoles + 2 * deltaPhaseMoles) * dRhoDP) / rho2);
            }

            // now calculate the final stuff
            double numParam = (thermTerm1 + thermTerm2);
            double denomParam = thermTerm3;

            // For example one vapour phase with n 100, Δn −1, molar density 0.05, dρ/dP 1e-5 and
            // ΔT 0: term1 −20, term3 98e-5/0.0025 = 0.392, so ΔP ≈ −51.
            double deltaPres = numParam / denomParam;

            this.deltaP = deltaPres;         
            // Stored as both deltaP and the new pressure; DoCompositionBalance later subtracts
            // deltaP to find the start-of-step pressure.
            vesselPressure = upstreamPressure + deltaPres;
            
            // we need to flash the stream to the tank conditions 
            myStream.GetPhaseByID(0).Pressure.Value = vesselPressure;
            myStream.GetPhaseByID(0).Temperature.Value = vesselTemperature;

            myPPP.FlashStream(myStream, FlashType.TemperaturePressure, vesselPressure, vesselTemperature);
            // The composition balance runs if either the stream now or the configured tank has two
            // phases.
            if ((myStream.NumberOfPhases == 2) || (tankNumberofPhases == 2))
            {
                DoCompositionBalance(myStream, myPPP);
            }

            return vesselPressure;

        }

        /// <summary>
        /// This function calculates the energy balance due to the outflow of fluid
        /// and any other system heat losses
        /// </summary>
        /// <param name="myStream">inlet fluid in the tank</param>
        /// <returns>change in temperature</returns>
        public double EnthalpyBalance(IFlowStream myStream, IPhysicalPropertyPackage myPPP, IFlowStream outStream,
                                                double tstep, double massFlow, HLCalcuationType HL, DetailedUType Uoption, OperatingMode op)
        {
            // declare local variables
            double temperature = 0;
            double heatLoss = 0;
            int nPhases = myStream.NumberOfPhases;

            // calculate DeltaT And DeltaP
            double outputCp = outStream.GetPhaseByID(0).Cp.Value;
            double deltaMass = tstep * massFlow; // delta mass in kg

            double vesselTemperature = this.vesselTemperature;
            // Single-phase mass comes from the overall density and the full volume, not from the
            // stored holdup.
            double vesselMass = vesselVolume * myStream.GetPhaseByID(0).Density.Value;
            double remainingMass = vesselMass - deltaMass;
            double cv = 0;
            // V stays zero, so the kinetic-energy terms below contribute nothing.
            double V = 0;
            double extraDuty = 0;

            // First find the heat loss due to the various heat sources
            extraDuty = this.CalcExtraDuty(op);

            switch (HL) 
            {
                case HLCalcuationType.Simple:
                    {
                        // Calcultae heat loss according to Ullmann/Fourier
                        heatLoss = HeatLoss.CalculateSimpleLoss(overallU, ambientTemperature, vesselTemperature,
                                                                            vesselArea, extraDuty);
                        // The Simple mode pins the wall temperatures to the fluid and ambient
                        // values on every step.
                        innerTemperature = vesselTemperature;
                        outerTemperature = ambientTemperature;
                        middleTemperature = outerTemperature;
                        break;
                    }
                case HLCalcuationType.Detailed:
                    {
                        // The Detailed mode passes this object, so the heat-loss code can read and
                        // update its areas, wall temperatures and coefficients.
                        heatLoss = HeatLoss.CalculateDetailedLoss(this, myStream,
                                                                  Uoption, extraDuty, tstep);                       
                        break;
                    }
                case HLCalcuationType.None:
                    {
                        // With no heat loss modelled, only the extra duty acts, and it enters with
                        // a negative sign, so heat input raises the temperature.
                        heatLoss = -extraDuty;
                        break;
                    }

            }

            // Converts a rate into energy for this step.
            heatLoss = heatLoss * tstep;

            // if the stream on test is vapour only
            if (nPhases == 1)
            {
                IFlowStream tempStream = new FlowStream(1);

                // fine the phase it is to be tested on
                // create a new test stream
                PhaseType phaseType = outStream.GetPhaseByID(1).PhaseType;
                IPhase phase = myStream.GetPhaseByType(phaseType);
                IPhase tempPhase = tempStream.GetPhaseByID(0);
                tempStream.SetPhaseByID(1, phase);
                tempPhase.UpdatePhaseByValue(phase);
                tempPhase.PhaseType = PhaseType.OverallPhase;
                
                // find the heat capacity ON A MASS BASIS of the test stream  
                cv = myPPP.CalculateCv(tempStream, phaseType);

                // work out the final temperature of the tank

                double top = (vesselMass * cv * vesselTemperature) - (deltaMass * (outputCp * vesselTemperature)) - 0.5 * deltaMass * Math.Pow(V, 2) - heatLoss;
                double bottom = (remainingMass * cv);
                double temp = top / bottom;

                temperature = temp - vesselTemperature;

                // set the class level property vesselTemperature
                this.vesselTemperature = temp;
            }
            else if (nPhases == 2)
            {

                // Create to temp streams to find the ideal gas heat capacity of
                // the vapour and liquid phase
                IFlowStream tempVapourStream = new FlowStream(1);
                IPhase phaseVap = myStream.GetPhaseByType(PhaseType.VapourPhase);
                IPhase tempPhaseVap = tempVapourStream.GetPhaseByID(0);
                tempVapourStream.SetPhaseByID(1, phaseVap);
                tempPhaseVap.UpdatePhaseByValue(phaseVap);
                tempPhaseVap.MolarVapourFraction.Value = 1.0;
                tempPhaseVap.PhaseType = PhaseType.OverallPhase;

                IFlowStream tempLiquidStream = new FlowStream(1);
                IPhase phaseLiq = myStream.GetPhaseByType(PhaseType.LiquidPhase);
                IPhase tempPhaseLiq = tempLiquidStream.GetPhaseByID(0);
                tempLiquidStream.SetPhaseByID(1, phaseLiq);
                tempPhaseLiq.UpdatePhaseByValue(phaseLiq);
                tempPhaseLiq.MolarVapourFraction.Value = 0.0;
                tempPhaseLiq.PhaseType = PhaseType.OverallPhase;

                // now find out the phase mass capacities
                double cvVap = myPPP.CalculateCv(tempVapourStream, PhaseType.VapourPhase);
                double cvLiq = myPPP.CalculateCv(tempLiquidStream, PhaseType.LiquidPhase);

                double massLiq = vesselLiqMass;
                // deltaMass is added back to vesselVapMass, which DoMassBalance reduced when
                // vapour flowed out; the bottom term then removes it again, whichever phase
                // actually left.
                double massVap = vesselVapMass + deltaMass;

                // work out the final temperature of the tank
                double top = ((massVap * cvVap) + (massLiq * cvLiq)) * (vesselTemperature) -
                                                deltaMass * (outputCp * vesselTemperature) -
                                                0.5 * deltaMass * Math.Pow(V, 2) -
                                                 heatLoss;
                double bottom = ((massVap - deltaMass) * cvVap) + (massLiq * cvLiq);
                double temp = top / bottom;

                this.vesselTemperature = temp;
                // The local still holds the start-of-step temperature, so the returned value is
                // the change over the step.
                temperature = temp - vesselTemperature;
            }
            else
            {
                temperature = 0;
            }

            return temperature;
        }


        /// <summary>
        /// Returns the extra heat input for the operating mode; a mode not matched by any case
        /// returns 0.
        /// </summary>
        private double CalcExtraDuty(OperatingMode opMode)
        {
            double extraDuty = 0;
            double p1;
            double p2;
            double p3;
            switch (opMode) 
            {
                case OperatingMode.Adiabatic:
                    {
                        extraDuty = 0;
                        break;
                    }
                case OperatingMode.FireDuty:
                    {
                        p1 = this.heatFluxC1;
                        p2 = this.heatFluxC2;
                        p3 = this.heatFluxC3;
                        double p4 = this.heatFluxC4;
                        double p5 = this.heatFluxC5;
                        double tsinceStart = this.currentTime;
                        if (this.initLiqHeight == 0)
                        {
                            extraDuty = 0;
                        }
                        else
                        {
                            // For example p1 1000, p2 10, t 5, p3 2, p4 350, T 300, p5 500 and
                            // level ratio 0.8 give 1000 + 50 + 100 + 400 = 1550.
                            extraDuty = p1 + (p2 * tsinceStart) + (p3 * (p4 - vesselTemperature)) + (p5 * (liqHeight / initLiqHeight));
                        }
                        break;

                    }
                case OperatingMode.FireAPI521:
                    {
                        p1 = this.heatFluxC1;
                        p2 = 0.82; // per API 521
                        // The exponent is fixed here and written back into heatFluxC2, replacing
                        // any value set through HeatFluxC2.
                        heatFluxC2 = p2;
                        p3 = this.heatFluxC3;
                        if (this.initLiqHeight == 0)
                        {
                            extraDuty = 0;
                        }
                        else
                        {
                            // InitWettedArea throws if initLiqHeight exceeds the vessel height.
                            // The area shrinks by p3 times the fraction of level lost; for example
                            // area 1.571, half the level gone and p3 1 give 0.785, and a duty of
                            // p1 × 0.785^0.82 ≈ 0.82·p1.
                            double area = this.InitWettedArea();
                            double effectiveArea = area * (1 - p3 * (1 - (liqHeight / initLiqHeight)));
                            extraDuty = p1 * (Math.Pow(p3 * effectiveArea, p2));
                        }                       
                        break;
                    }
                case OperatingMode.FireStephanBoltzmann:
                    {
                        double sigma = 0.0000000567;
                        // With the defaults (1273.15 and 298.15, emissivities 0.5 and 0.3) over a
                        // total area of about 6.283 this is roughly 4.67e5.
                        extraDuty = vesselTotalArea * sigma * ((flameEmissivity * Math.Pow(flameTemperature, 4)) - (vesselEmissivity * Math.Pow(vesselTemperature, 4)));
                        break;
                    }
            }

            return extraDuty;
        }

        /// <summary>
        /// This function calculates the new liquid height, vapourvol, and LiqVol based on the change in the
        /// vapour liquid ratio as a consequece of flowing fluid
        /// </summary>
        /// <param name="myStream"></param>
        public void AdjustPhaseMoles(IFlowStream myStream, IPhysicalPropertyPackage myPPP)
        {
            double pressure = vesselPressure;

            double temperature = vesselTemperature;
            double vapourDensity = 0;
            double vapourMW = 0;
            double liquidDensity = 0;
            double liquidMW = 0;
            myPPP.FlashStream(myStream,
                                FlashType.TemperaturePressure,
                                pressure,
                                temperature);

            vapourDensity = myStream.GetPhaseByType(PhaseType.VapourPhase).Density.Value;
            vapourMW = myStream.GetPhaseByType(PhaseType.VapourPhase).MolecularWeight.Value;
            vesselVapRho = vapourDensity;
            vesselVapMW = vapourMW;
            liquidDensity = myStream.GetPhaseByType(PhaseType.LiquidPhase).Density.Value;
            liquidMW = myStream.GetPhaseByType(PhaseType.LiquidPhase).MolecularWeight.Value;
            vesselLiqRho = liquidDensity;
            vesselLiqMW = liquidMW;

            // A zero volume means the tank held a single phase, so there is no existing split to
            // adjust and the equilibrium split is used instead.
            if ((liqVol == 0) || (vapVol == 0))
            {
                deltaVapLiq = 0;
                CalcPhaseVolumesfromEqbm(myStream);
            }
            else
            {
                // From V = mv/ρv + (M − mv)/ρl: for example V 1.178, M 400, ρl 500 and ρv 10 give
                // (1.178 − 0.8)/0.098 ≈ 3.86 of vapour mass.
                double perfectMixtureVol = vesselVolume - (vesselTotalMass / liquidDensity);
                double specificVolumeDifference = (1 / vapourDensity - 1 / liquidDensity);
                double newVapMass = perfectMixtureVol / specificVolumeDifference;
                this.deltaVapLiq = newVapMass - vesselVapMass;
                vesselVapMass = newVapMass;
                vesselLiqMass = vesselTotalMass - vesselVapMass;
                vapVol = (vesselVapMass / vapourDensity);
                liqVol = (vesselLiqMass / liquidDensity);
                // The transfer is added to the outflow deltas already in place, so UpdatePressure
                // and later steps see both outflow and phase change.
                deltaVapMoles = deltaVapMoles + (deltaVapLiq / vapourMW);
                deltaLiqMoles = deltaLiqMoles - (deltaVapLiq / liquidMW);
            }

                // The level follows the new liquid volume; for example 0.792 over a 0.785
                // cross-section gives about 1.009.
                liqHeight = liqVol / (Math.PI * (vesselDiameter / 2.0) * (vesselDiameter / 2.0));

                vesselVapMoles = vesselVapMass / vapourMW;
                vesselLiqMoles = vesselLiqMass / liquidMW;
                vesselTotalMoles = vesselVapMoles + vesselLiqMoles;

            }


        }
}
