/*
 * Valve flow models giving mass flow from inlet and outlet pressures. ValveModel holds geometry
 * and opening; ComputeMassFlowRate flashes a clone of the stream at inlet pressure and
 * temperature, asks the overriding SimpleFlow for a flow, and optionally caps it at a choked flow
 * from HTFSUtility, reporting which applied. The subclasses differ only in their SimpleFlow
 * formula: resistance, supersonic and subsonic throat flow.
 */
using System;
using AspenTech.Hydraulics.PropertyUtilities;
using AspenTech.Hydraulics.HTFSMethodLib;

namespace TankModel
{
    public class ValveModel
    {

        #region Parameters
        protected double valveOpenPercent, deltaP, kValue, outletP, inletP, pipeDiameter, throatDiameter, dischargeCoeff;
        #endregion

        #region Constructors
        public ValveModel()
        {
            InitializeValve();
        }
        #endregion

        #region Valve functions
        protected void InitializeValve()
        {
            // Defaults: fully open, K of 1, pipe diameter 0.1, throat diameter 0.005, discharge
            // coefficient 1.
            kValue = 1;
            valveOpenPercent = 100;
            pipeDiameter = 0.1;
            throatDiameter = 0.005;
            dischargeCoeff = 1;

        }
        public double ValveOpenPercent
        {
            get { return valveOpenPercent; }
            set { valveOpenPercent = value; }
        }

        public double KValue
        {
            get { return kValue; }
            set { kValue = value; }
        }

        public double DischargeCoeff
        {
            get { return dischargeCoeff; }
            set { dischargeCoeff = value; }
        }


        public double OutletP
        {
            get { return outletP; }
            set { outletP = value; }
        }


        public double IntelP
        {
            get { return inletP; }
            set { inletP = value; }
        }

        public double ThroatDiameter
        {
            get { return throatDiameter; }
            set { throatDiameter = value; }
        }

        public double PipeDiameter
        {
            get { return pipeDiameter; }
            set { pipeDiameter = value; }
        }

        // This returns the flow area for a given diameter.
        public double flowArea(double dia)
        {
            // πd²/4; e.g. d=0.1 gives about 0.007854.
            return Math.PI * dia * dia / 4.0;
        }

        public double pipeArea()
        {
            return flowArea(pipeDiameter);
        }

        public double throatArea()
        {
            // Opening scales the throat diameter, not its area, so 50% open gives a quarter of the
            // full throat area.
            return flowArea((this.valveOpenPercent / 100) * this.throatDiameter);
        }

        #endregion

        #region Flow functions


        /// <summary>
        /// Base returns zero flow; the subclasses override it.
        /// </summary>
        public virtual double SimpleFlow(IFlowStream myStream, double inletP, double outletP)
        {
            return 0;
        }


        public double ComputeMassFlowRate(IPhysicalPropertyPackage myPPP, IFlowStream myStream, double temp, double inletP, double outletP, bool checkChoke, out bool isChoked)
        {
            double simpleFlow = 0,  pipeArea = 0, throatArea = 0;

            // An unset pipe diameter is replaced by 0.1 and written back to the field.
            if (pipeDiameter == RealValue.FEMPTY)
            {
                pipeDiameter = 0.1;
                pipeArea = flowArea(pipeDiameter);
            }
            else
            {
                pipeArea = flowArea(pipeDiameter);
            }

            if (throatDiameter == RealValue.FEMPTY)
            {
                // Without a throat diameter, the opening fraction is applied to the pipe diameter.
                throatArea = flowArea(valveOpenPercent / 100.0 * pipeDiameter);
            }
            else
            {
                throatArea = flowArea(valveOpenPercent / 100.0 * throatDiameter);
            }

            isChoked = false;

            IFlowStream streamCopy = (IFlowStream)((ICloneable)myStream).Clone();
            // SimpleFlow and the choked-flow routine read the flashed clone, at inlet pressure and
            // the given temperature, rather than myStream.
            myPPP.FlashStream(streamCopy, FlashType.TemperaturePressure, inletP, temp);
            simpleFlow = SimpleFlow(streamCopy, inletP, outletP);


            // Without the choke check isChoked stays false.
            if (!checkChoke)
                return simpleFlow;

            double chokeFlow = HTFSUtility.CalculateChokedFlow(myPPP, streamCopy, pipeArea, throatArea, inletP, outletP);
            // The smaller of the two flows is returned; equal values count as choked.
            if (simpleFlow < chokeFlow)
            {
                isChoked = false;
                return simpleFlow;
            }
            else
            {
                isChoked = true;
                return chokeFlow;
            }

        }

        #endregion

    }

    public class SimpleResistanceValve : ValveModel
    {
        public SimpleResistanceValve()
        {
            InitializeValve();
        }

        public override double SimpleFlow(IFlowStream myStream, double inletP, double outletP)
        {
            double dP = inletP - outletP;
            IPhase vPhase = myStream.GetPhaseByID(0);
            double vDensity = vPhase.Density.Value;

            // Flow = K·(open/100)·sqrt(ΔP·ρ) with density from phase 0; e.g. K=1, 50% open,
            // ΔP=1e5, ρ=10 gives sqrt(250000) = 500. If outletP exceeds inletP the root argument
            // is negative and Math.Sqrt returns NaN.
            if (kValue > 0 && valveOpenPercent > 0)
            {
                // mass flow = K * open * rt(dP)
                return (kValue * Math.Sqrt(valveOpenPercent * valveOpenPercent * 0.0001 * dP * vDensity));
            }
            else
            {
                // Zero K or a closed valve gives no flow.
                return 0;
            }
        }
    }

    public class SupersonicValve : ValveModel
    {
        public SupersonicValve()
        {
            this.dischargeCoeff = 1.0;
        }

        public override double SimpleFlow(IFlowStream myStream, double inletP, double outletP)
        {
            double Cd = this.dischargeCoeff;
            double area = this.throatArea();
            IPhase vPhase = myStream.GetPhaseByID(0);
            double den = vPhase.Density.Value;

            // Cd·A·sqrt(Pin·ρ), independent of outlet pressure.
            return Cd * area * Math.Sqrt(inletP * den);

        }
    }

    /*
     * The greater the downstream pressure difference,
     * the higher the flowrate
     */
    public class SubsonicValve : ValveModel
    {
        public SubsonicValve()
        {
            dischargeCoeff = 1.0;
        }

        public override double SimpleFlow(IFlowStream myStream, double inletP, double outletP)
        {
            double Cd = this.dischargeCoeff;
            double area = this.throatArea();
            IPhase vPhase = myStream.GetPhaseByID(0);
            double den = vPhase.Density.Value;

            // Cd·A·sqrt((Pin² − Pout²)·ρ/Pin); e.g. Pin=2e5, Pout=1e5, ρ=2 gives sqrt(3e5) ≈ 548
            // times Cd·A.
            return Cd * area * Math.Sqrt((inletP + outletP) * (inletP - outletP) * den / inletP);
        }
    }
}
