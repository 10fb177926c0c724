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
        public double U0 { get => U.Min; set => U = new Interval(value, U.Max); }
        public double U1 { get => U.Max; set => U = new Interval(U.Min, value); }
        public double V0 { get => V.Min; set => V = new Interval(value, V.Max); }
        public double V1 { get => V.Max; set => V = new Interval(V.Min, value); }
        public double W0 { get => W.Min; set => W = new Interval(value, W.Max); }
        public double W1 { get => W.Max; set => W = new Interval(W.Min, value); }
        /// <summary>
        /// True only when all three intervals are valid.
        /// </summary>
        public bool IsValid
        {
            get { return U.IsValid && V.IsValid && W.IsValid; }
        }
    }
}
