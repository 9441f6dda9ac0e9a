/*
 * Computes heat flow between a tank's fluid and ambient air through a metal wall and an insulation
 * layer, and steps the wall-layer temperatures forward in time. CalculateSimpleLoss uses one
 * overall coefficient. CalculateDetailedLoss sums inside-film, metal, insulation and outside-film
 * resistances in series, with the film coefficients either held fixed or re-estimated by
 * EstimateU, CalculateHAir and CalculateHFluidWall. The coefficient routines read and write state
 * on the TankHoldup (InsideU, OutsideU, InsideLiqU, InsideVapU and the three wall temperatures),
 * so each call changes the inputs of the next.
 */
using System;
using AspenTech.Hydraulics.PropertyUtilities;
using AspenTech.Hydraulics.HTFSMethodLib;

namespace TankModel
{
    public static class HeatLoss
    {
        public static double CalculateSimpleLoss(double overallU, double ambientT, double fluidT, double area, double externalQ)
        {
            // Net loss is U·A·(Tf − Ta) minus the external heat input; e.g. U=5, A=10, Tf=350,
            // Ta=300, externalQ=100 gives 2500 − 100 = 2400.
            return overallU * area * (fluidT - ambientT) - externalQ;
        }


        /// <summary>
        /// Returns the heat flowing from the fluid into the inner wall, and as side effects
        /// advances the inner and outer wall temperatures by one explicit step of length tstep and
        /// updates the vessel's film coefficients.
        /// </summary>
        public static double CalculateDetailedLoss(TankHoldup vessel, IFlowStream myStream, 
            DetailedUType Uoption, double externalQ, double tstep)
                {
                    double ha = 0, hw = 0;
                    double dQ = 0;
                    double dL, dLi, dKp, dKi;
                    double Tf = vessel.VesselTemperature;
                    double Ta = vessel.AmbientTemperature;
                    double Tdiff = Tf - Ta;
                    double dArea = vessel.VesselTotalArea;
                    double Rp, Ri, RU, Qi;
                    double T1 = vessel.InnerTemperature;
                    double T2 = vessel.MiddleTemperature;
                    double T3 = vessel.OuterTemperature;
                    double powerLi;
                    double powerKi;

                    dL = vessel.MetalThk;
                    dLi = vessel.InsulationThk;
                    dKp = vessel.MetalConductivity;        
                    dKi = vessel.InsulationConductivity;

                    // Conductive resistances of the metal and insulation layers over the whole
                    // vessel area.
                    Rp = dL / (dKp * dArea);
                    Ri = dLi / (dKi * dArea);
                    RU = Ri + Rp;

                    if (Uoption == DetailedUType.FixedU)
                    {
                        // use fixed vessel.OutsideU for ha, fixed inside liquid/vapour U for hw
                        ha = vessel.OutsideU;
                        double Liqfrac;
                        // Liquid fill fraction by height; e.g. 2 m of liquid in an 8 m vessel
                        // gives 0.25, so hw = 0.25·InsideLiqU + 0.75·InsideVapU.
                        Liqfrac = vessel.LiqHeight / vessel.VesselHeight;
                        hw = Liqfrac * vessel.InsideLiqU + (1 - Liqfrac) * vessel.InsideVapU;
                        vessel.InsideU = hw;
                        
                    }
                    else
                    {
                        //Update U, hw,ha based on ambient T and vessel T
                        EstimateU(vessel, myStream);
                        ha = CalculateHAir(vessel);
                        hw = CalculateHFluidWall(vessel, myStream);
                        vessel.InsideU = hw;
                    }

                    // At this point dQ holds the total series resistance per unit area; it becomes
                    // a heat flow only in the unequal-temperature branch below.
                    dQ = 1 / (hw) + 1 / (ha) + dL / dKp + dLi / dKi;


                    if (Tf == Ta)
                    {
                        // With no temperature difference there is no flow: both surfaces take the
                        // fluid or ambient temperature, and both film coefficients are set to 0.1
                        // on the vessel.
                        dQ = 0;
                        T1 = Tf; T3 = Ta; T2 = Ta;
                        hw = 0.1; ha = 0.1;
                        vessel.InsideU = hw;
                        vessel.OutsideU = ha;
                    }
                    else
                    {
                        // Steady series flow Q = ΔT·A/Σresistance, then the surface temperatures
                        // from the drops across each film. Example: Tf=400, Ta=300, A=10, hw=100,
                        // ha=10, metal L/k=0.0001, insulation L/k=0.1 gives Σ=0.2101, Q≈4760,
                        // T1≈395.24, T3≈347.6, T2≈395.19.
                        dQ = Tdiff * dArea / (dQ);
                        T1 = Tf - dQ / (hw * dArea);
                        T3 = Ta + dQ / (ha * dArea);
                        // Without insulation the metal/insulation interface coincides with the
                        // outer surface.
                        if (dLi != 0)
                            T2 = T1 - dQ * dL / (dKp * dArea);
                        else
                            T2 = T3;
                    }

                

                // Heat leaving the fluid through the inside film, using the steady-state T1; this
                // is the value returned.
                Qi =hw * dArea* (Tf - T1);
                // dQ is reused as heat leaving the outer surface to air, less the external heat
                // input.
                dQ = (ha * dArea * (T3 - Ta)) - externalQ;
                // Conduction through the insulation; with no insulation it equals dQ, so netQ is
                // zero.
                if (dLi != 0)
                    powerLi = (T2 - T3) / (Ri);
                else
                    powerLi = dQ;

                // Imbalance between heat entering the insulation and heat leaving its outer
                // surface, which the insulation mass stores or releases.
                double netQ = (powerLi- dQ);

                double Mi = vessel.InsulationDensity;
                double Ci = vessel.InsulationCp;

                double dt = 0;
                // Explicit step dT = netQ·tstep/(thickness·area·density·cp); e.g. netQ=50,
                // tstep=10, thickness 0.05, area 10, density 100, cp 1000 gives 500/50000 = 0.01.
                if (dLi != 0)
                    dt = netQ * tstep / (dLi * dArea * Mi * Ci);
                else
                {
                    // An uninsulated wall has no insulation heat capacity, so the outer and middle
                    // temperatures are pinned to T3.
                    dt = 0;
                    vessel.OuterTemperature = T3;
                    vessel.MiddleTemperature = T3;
                    T2 = vessel.MiddleTemperature;
                }
                T3 =  T3 + dt;
                    vessel.OuterTemperature = T3;


                    // Heat conducted through the metal minus what passes into the insulation, i.e.
                    // the heat the metal retains.
                    powerKi = ((T1 - T2) / Rp) - powerLi;

                    double Mp = vessel.MetalDensity;
                    double Cp = vessel.MetalCp;

                    // Explicit step of the inner wall temperature using the metal heat capacity
                    // area·thickness·density·cp.
                    T1 = T1 + powerKi * tstep / (dArea * dL * Mp * Cp);
                vessel.InnerTemperature = T1;

                // Qi was computed before the temperature steps, so it reflects the start of this
                // step.
                return Qi;
            }

        //Try to get accurate result
        public static void EstimateU(TankHoldup vessel, IFlowStream myStream)
        {
            // At most 50 passes; iteration stops once the change in the three wall temperatures
            // falls to 0.01 or below.
            int n = 50;
            double Q = 0;
            double Tf = vessel.VesselTemperature;
            double Ta = vessel.AmbientTemperature;
            double Tdiff = Tf - Ta;
            double dArea = vessel.VesselTotalArea;

            double dtol, dcrit;
            dtol = 0.01;
            dcrit = 1000;

            double RU, dL, dLi, dKp, dKi;

            dL = vessel.MetalThk;
            dLi = vessel.InsulationThk;
            dKp = vessel.MetalConductivity;
            dKi = vessel.InsulationConductivity;
            for (int i = 0; (dcrit > dtol && i < n); i++)
            {

                // Each pass uses the coefficients written onto the vessel by the previous pass's
                // CalculateHAir and CalculateHFluidWall calls.
                double hi_o = vessel.InsideU;
                double ho_o = vessel.OutsideU;
                RU = 1 / hi_o + 1 / ho_o + dL / dKp + dLi / dKi;
              
                Q = Tdiff * dArea / (RU);
                double th1 = Tf - Q / (hi_o * dArea);
                double ta2 = Ta + Q / (ho_o * dArea);
                
                double tw1 = th1 - Q * dL / (dKp * dArea);
                // Without insulation the middle temperature equals the outer surface temperature.
                if (dLi == 0)
                    tw1 = ta2;
                // Euclidean norm of the change in the three wall temperatures; e.g. changes of
                // 0.006, 0.008 and 0 give 0.01, which ends the loop because the test is strictly
                // greater than dtol.
                double dError1 = Math.Pow((vessel.InnerTemperature - th1), 2) + Math.Pow((vessel.OuterTemperature - ta2), 2) + Math.Pow((vessel.MiddleTemperature - tw1), 2);
                dcrit = Math.Sqrt(dError1);
                vessel.InnerTemperature = th1;
                vessel.OuterTemperature = ta2;
                vessel.MiddleTemperature = tw1;
                // Return values are discarded; these calls matter for writing OutsideU and InsideU
                // onto the vessel for the next pass.
                CalculateHAir(vessel);
                CalculateHFluidWall(vessel, myStream);
            }

        }

        // Outside vessel, heat transfer from outside wall to air
        // h =c*d(T)^m
        public static double CalculateHAir(TankHoldup vessel)
        {
            // AirC and Airm are used only when AutoSelectCm is false.
            double C = vessel.AirC;
            double m = vessel.Airm;
            double h = vessel.VesselHeight;
            double deltaT = Math.Abs(vessel.OuterTemperature - vessel.AmbientTemperature);
            bool AutoCam = vessel.AutoSelectCm;
            double AmbientTemperature = vessel.AmbientTemperature;
            double VesselWallTemperature = vessel.OuterTemperature;
            // Film temperature is the mean of ambient and outer wall, shifted by 273.15 so the
            // property fits below take it in °C.
            double film_temp = 0.5 * (AmbientTemperature + VesselWallTemperature) - 273.15;
            double T2 = film_temp * film_temp;
            double U = 0;
            // Exponential-of-quadratic correlations in film temperature supply Cp, Kf, mu and rho
            // for the Prandtl and Grashof numbers.
            double Cp = Math.Exp(4.485062E-07 * T2 + 4.145089E-05 * film_temp - 0.002527031) * 1000;
            double Kf = Math.Exp(-4.226676E-06 * T2 + 0.002876057 * film_temp - 3.726222);
            double mu = Math.Exp(-4.874027E-06 * T2 + 0.002795861 * film_temp - 10.94041);
            double rho = Math.Exp(4.969745E-06 * T2 - 0.003614763 * film_temp + 0.2624182);
            // Expansion coefficient is taken as 1 over the absolute film temperature.
            double Beta = 1 / (film_temp + 273.15);
            double Pr = DimensionlessNumbers.PrandtlNumber(Cp, mu, Kf);
            double Gr = DimensionlessNumbers.GrashofNumber(Beta, VesselWallTemperature, 
                AmbientTemperature, h, mu, rho);
            // Below Gr·Pr of 1e9 the coefficient scales with (ΔT/height)^0.25, otherwise with
            // ΔT^(1/3) independent of height; e.g. auto mode, ΔT=16, height 1 gives 1.42·2 = 2.84.
            if ((Gr * Pr) < 1.0E9)
            {
                if(AutoCam)
                    U = 1.42 * Math.Pow((deltaT / h), 0.25);
                else
                    U = C * Math.Pow((deltaT / h), m);
            }
            else
            {
                if (AutoCam)
                    U = 1.31 * Math.Pow((deltaT), 0.3333);
                else
                U = C * Math.Pow((deltaT), m);
            }
            // Stored on the vessel so the fixed-coefficient path of CalculateDetailedLoss can
            // reuse it.
            vessel.OutsideU = U;
            return U;
        }
        
        /// <summary>
        /// Inside-wall coefficient for the vapour phase: a Nusselt-type U = c·(Gr·Pr)^m, converted
        /// to h = U·k/height and stored as InsideVapU.
        /// </summary>
        public static double CalculateHVapWall(TankHoldup vessel, IFlowStream myStream)
        {
            IPhase vap = myStream.GetPhaseByType(PhaseType.VapourPhase);
            double c = vessel.VapourWallC;
            double m = vessel.VapourWallm;
            bool AutoCM = vessel.AutoSelectCm;
            double U = 0;
            double Cam = 1.0;
            double d = vessel.VesselHeight;

            double kw = vap.Conductivity.Value;
            double Cw = vap.Cp.Value;
            double muw = vap.Viscosity.Value;
            double Prw = DimensionlessNumbers.PrandtlNumber(Cw, muw, kw);
            double Tw = vessel.InnerTemperature;
            double Tf = vessel.VesselTemperature;
            double rhow = vap.Density.Value;
            // Grashof uses 1/Tf as expansion coefficient and vessel height as length, with vapour
            // properties from the stream.
            double Grw = DimensionlessNumbers.GrashofNumber(1 / Tf, Tw, Tf, d, muw, rhow);
            double CrtGm = Grw * Prw;
            // The logarithm is floored at −1.
            double logGm = Math.Log10(CrtGm);
            if (logGm < -1.0)
                logGm = -1.0;
            if (AutoCM)
            {
                
                // In auto mode, Gr·Pr of 1e4 up to 1e9 uses c=0.59, m=0.25, and 1e9 or more uses
                // c=0.1, m≈1/3; e.g. Gr·Pr=1e6 gives 0.59·31.6 ≈ 18.7.
                if (CrtGm < 1.0E4)
                {
                    if (logGm >= 5.0)
                        Cam = 1.0 + 0.8 / 3.0 * (logGm - 5.0);
                    else if (logGm >= 3.00)
                        Cam = 0.6 + 0.2 * (logGm - 3.0);
                    else if (logGm < 3.0 && logGm >= 1)
                        Cam = 0.31 + 0.145 * (logGm - 1.0);
                    else
                        Cam = 0.31 - 0.08 * (1.0 - logGm);

                    U = Math.Pow(10, Cam);
                    // Below 1e4 the result uses the vessel's own c and m.
                    U = (c * Math.Pow((Grw * Prw), m));
                }
                else if (CrtGm >= 1.0E4 && CrtGm < 1.0E9)
                {
                    c = 0.59;
                    m = 0.25;
                    U = (c * Math.Pow((Grw * Prw), m));
                }
                else if (CrtGm >= 1.0E9)// Greater than 10^9
                {
                    c = 0.1;
                    m = 0.333333;
                    U = (c * Math.Pow((Grw * Prw), m));
                }
            }
            else
            {
                U = c * Math.Pow((Grw * Prw), m);
            }
            // Dividing by vessel height turns the dimensionless U into a film coefficient.
            double hw = U * kw / d;
            vessel.InsideVapU = hw;
            return hw;
        }
        
        /// <summary>
        /// Liquid counterpart of CalculateHVapWall, stored as InsideLiqU; the Grashof length here
        /// is the vessel diameter while the final coefficient divides by vessel height.
        /// </summary>
        public static double CalculateHLiqWall(TankHoldup vessel, IFlowStream myStream)
        {
            IPhase Liq = myStream.GetPhaseByType(PhaseType.LiquidPhase);
            double c = vessel.LiquidWallC;
            double m = vessel.LiquidWallm;
            bool AutoCM = vessel.AutoSelectCm;
            double U = 0;
            double Cam = 1.0;
            double d = vessel.VesselHeight;
            double kw = Liq.Conductivity.Value;
            double Cw = Liq.Cp.Value;
            double muw = Liq.Viscosity.Value;
            double Prw = DimensionlessNumbers.PrandtlNumber(Cw, muw, kw);
            double Tw = vessel.InnerTemperature;
            double Tf = vessel.VesselTemperature;
            double dia = vessel.VesselDiameter;
            double rhow = Liq.Density.Value;
            double Grw = DimensionlessNumbers.GrashofNumber(1 / Tf, Tw, Tf, dia, muw, rhow);
            double CrtGm = Grw * Prw;
            double logGm = Math.Log10(CrtGm);
            if (logGm < -1.0)
                logGm = -1.0;
            if (AutoCM)
            {
                if (CrtGm < 1.0E4)
                {
                    if (logGm >= 5.0)
                        Cam = 1.0 + 0.8 / 3.0 * (logGm - 5.0);
                    else if (logGm >= 3.00)
                        Cam = 0.6 + 0.2 * (logGm - 3.0);
                    else if (logGm < 3.0 && logGm >= 1)
                        Cam = 0.31 + 0.145 * (logGm - 1.0);
                    else
                        Cam = 0.31 - 0.08 * (1.0 - logGm);

                    U = Math.Pow(10, Cam);
                    U = (c * Math.Pow((Grw * Prw), m));
                }
                else if (CrtGm >= 1.0E4 && CrtGm < 1.0E9)
                {
                    c = 0.59;
                    m = 0.25;
                    U = (c * Math.Pow((Grw * Prw), m));
                }
                else if (CrtGm >= 1.0E9)// Greater than 10^9
                {
                    c = 0.1;
                    m = 0.333333;
                    U = (c * Math.Pow((Grw * Prw), m));
                }
            }
            else
            {
                U = c * Math.Pow((Grw * Prw), m);
            }
            double hw = U * kw / d;
            vessel.InsideLiqU = hw;
            return hw;
        }
        
        // inside vessel hw
        public static double CalculateHFluidWall(TankHoldup vessel, IFlowStream myStream)
        {
            // Sets InsideU from the phases present in the stream and returns it.
            double Hw = 0;
            double HwVap = 0;
            double HwLiq = 0;
            int NP = myStream.NumberOfPhases;

            // Two phases are blended by liquid height fraction; e.g. fraction 0.25 gives
            // 0.75·HwVap + 0.25·HwLiq.
            if(NP == 2)
            {
                HwVap = CalculateHVapWall(vessel, myStream);
                HwLiq = CalculateHLiqWall(vessel, myStream);
                double LiqFraction = vessel.LiqHeight / vessel.VesselHeight;
                Hw = (1.0 - LiqFraction) * HwVap + LiqFraction * HwLiq;
            }
            else if(NP == 1)
            {
                // With one phase, the phase with ID 1 decides whether the vapour or liquid
                // correlation applies.
                if(myStream.GetPhaseByID(1).PhaseType == PhaseType.VapourPhase)
                {
                    HwVap = CalculateHVapWall(vessel, myStream);
                    Hw = HwVap;
                }
                else
                {
                    HwLiq = CalculateHLiqWall(vessel, myStream);
                    Hw = HwLiq;
                }
            }
            else
            {
                // Zero or more than two phases gives a zero coefficient.
                Hw = 0;
            }
            vessel.InsideU = Hw;
            return Hw;
        }
}
}
