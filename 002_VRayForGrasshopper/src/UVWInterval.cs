/*
 * Holds three Rhino intervals for U, V and W and lets each end be read or set as a single number.
 */
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;

namespace VRayForGrasshopper
{
    public struct UVWInterval
    {
        public UVWInterval(Interval newU, Interval newV, Interval newW)
        {
            U = newU;
            V = newV;
            W = newW;
        }
        public Interval U { get; set; }
        public Interval V { get; set; }
        public Interval W { get; set; }
        /// <summary>
        /// Interval is a struct returned by copy, so each setter rebuilds the whole interval with
        /// one end replaced: with U = (0, 1), setting U1 to 5 makes U = (0, 5).
        /// </summary>
        public double U0 { get => U.T0; set => U = new Interval(value, U.T1); }
        public double U1 { get => U.T1; set => U = new Interval(U.T0, value); }
        public double V0 { get => V.T0; set => V = new Interval(value, V.T1); }
        public double V1 { get => V.T1; set => V = new Interval(V.T0, value); }
        public double W0 { get => W.T0; set => W = new Interval(value, W.T1); }
        public double W1 { get => W.T1; set => W = new Interval(W.T0, value); }
        /// <summary>
        /// True only when all three intervals are valid.
        /// </summary>
        public bool IsValid
        {
            get { return U.IsValid && V.IsValid && W.IsValid; }
        }
    }
}
