/*
 * Finds the roots of a cubic with real coefficients by Cardano's method in complex arithmetic.
 * Solve builds the discriminant and two helper terms, takes complex cube roots through Cbrt, and
 * turns each usable cube root into a root. When the discriminant is negative, it groups the
 * candidate roots by the sign of their imaginary part and averages each group into one result.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace VRayForGrasshopper
{
    internal static class CubicEquationSolver
    {
        /// <summary>
        ///   Helper cbrt function used in solution for the cubic equation
        /// </summary>
        ///  The de Moivre's formula is used for the calculations
        /// <param name="cplx">Complex number</param>
        /// <returns>The calculated cube root of the complex number</returns>
        internal static Complex[] Cbrt(Complex cplx)
        {
            // De Moivre: the modulus takes a real cube root and the angle is divided by three, and
            // the other two roots sit 120 degrees to either side; for 8 this gives 2, -1+1.732i
            // and -1-1.732i.
            double rho = Math.Pow(cplx.Magnitude, 1.0 / 3.0);
            double theta = cplx.Phase / 3.0;

            Complex root1 = new Complex(rho * Math.Cos(theta), rho * Math.Sin(theta));

            Complex root2 = new Complex(rho * Math.Cos(theta + 2 * Math.PI / 3), rho * Math.Sin(theta + 2 * Math.PI / 3));

            Complex root3 = new Complex(rho * Math.Cos(theta - 2 * Math.PI / 3), rho * Math.Sin(theta - 2 * Math.PI / 3));

            return new Complex[]
            {
                root1,
                root2,
                root3
            };
        }

        /// <summary>
        /// Calculates the roots of ax^3 + bx^2 + cx + d = 0 using Cardano's formulas
        /// https://en.wikipedia.org/wiki/Cubic_equation
        /// </summary>
        /// <param name="a">The X to the 3rd coefficient</param>
        /// <param name="b">The X to the 2nd coefficient</param>
        /// <param name="c">The X coefficient</param>
        /// <param name="d">The singular coefficient</param>
        /// <returns>Returns a list of 3 roots of the cubic equation. The imaginary part of the result is ignored</returns>
        /// <remarks>Uses [CubicEquationSolver.Cbrt(Complex cplx)] function</remarks>
        public static List<Complex> Solve(double a, double b, double c, double d)
        {
            // With a near zero the equation is not cubic, so three NaN roots are returned instead
            // of dividing by a.
            if (VRayGlobal.NearZero(a))
            {
                return new List<Complex>()
                {
                    new Complex(double.NaN,0),
                    new Complex(double.NaN,0),
                    new Complex(double.NaN,0)
                };
            }

            // D0 is the discriminant: positive for three distinct real roots, negative for one
            // real and two complex conjugate roots, and zero when roots repeat.
            double D0 = 18 * a * b * c * d - 4 * b * b * b * d + b * b * c * c - 4 * a * c * c * c - 27 * a * a * d * d;

            double D1 = b * b - 3 * a * c;

            // For (x-1)^3, a=1, b=-3, c=3, d=-1 gives D0=0 and D1=0, so r=-b/(3a)=1.
            if (VRayGlobal.NearZero(D0) && VRayGlobal.NearZero(D1))
            {
                // we have a tripple zero
                // there is only one root because all three roots collapse into one
                double r = -1 * b / 3.0 / a;
                return new List<Complex>
                {
                    new Complex(r,0),
                    new Complex(r,0),
                    new Complex(r,0)
                };
            }

            double C = 2 * b * b * b - 9 * a * b * c + 27 * a * a * d;
            double D2 = C * C - 4 * D1 * D1 * D1;

            Complex c2 = new Complex(0.5, 0);
            Complex clC = new Complex(C, 0);

            var Cs = new Complex[2]
            {
                new Complex(0,0),
                new Complex(0,0)
            };

            Cs[0] = new Complex(D2 < 0 ? 0.0d : Math.Sqrt(D2), D2 < 0 ? Math.Sqrt(-D2) : 0);
            Cs[1] = -Cs[0];

            List<Complex> tempC = new List<Complex>();
            foreach (var ci in Cs)
            {
                // Each of the two square-root signs gives (C plus or minus sqrt(D2))/2, whose
                // three cube roots become candidates; candidates of near-zero size are dropped
                // because the root formula uses their reciprocal.
                var cbrt = Cbrt((ci + clC) * c2);
                foreach (var complex in cbrt)
                {
                    if (!VRayGlobal.NearZero(complex.Magnitude))
                    {
                        tempC.Add(complex);
                    }
                }
            }

            List<Complex> results = new List<Complex>();
            if (D0 > 0 || VRayGlobal.NearZero(D0))
            {
                foreach (var ci in tempC)
                {
                    // Computes x = -(b + k + D1/k)/(3a) for each kept cube root k, so the list
                    // holds one entry per candidate.
                    results.Add((-1 / 3d / a) * (b + ci + Complex.Reciprocal(ci) * D1));
                }
            }
            else if (D0 < 0)
            {
                Complex[] cubic_roots = new Complex[3]
                {
                    new Complex(1.0, 0.0),
                    new Complex(-0.5, (0.5d * Math.Sqrt(3))),
                    new Complex(-0.5, (-0.5d * Math.Sqrt(3)))
                };

                List<Complex>[] ui = new List<Complex>[3]
                {
                    new List<Complex>(),
                    new List<Complex>(),
                    new List<Complex>()
                };

                foreach (var cubr in cubic_roots)
                {
                    foreach (var ci in tempC)
                    {
                        // Each candidate is also turned by the three unit cube roots, and each
                        // value goes into a real, negative-imaginary or positive-imaginary bin by
                        // the tolerance on its imaginary part.
                        var Eu = (-1 / 3d / a) * (b + (cubr * ci) + Complex.Reciprocal(cubr * ci) * D1);

                        if (VRayGlobal.NearZero(Eu.Imaginary))
                        {
                            ui[0].Add(Eu);
                            continue;
                        }

                        ui[Eu.Imaginary < 0 ? 1 : 2].Add(Eu);
                    }
                }

                // Each bin is averaged over its entries of non-negligible size, giving exactly
                // three results; an empty bin, or one holding only near-zero values, yields zero.
                foreach (var un in ui)
                {
                    Complex sum = new Complex();
                    int divisor = 0;
                    foreach (var complex in un)
                    {
                        if (!VRayGlobal.NearZero(complex.Magnitude))
                        {
                            sum += complex;
                            divisor++;
                        }
                    }

                    if (divisor > 0)
                        sum *= (1.0 / divisor);

                    results.Add(sum);
                }
            }

            return results;
        }
    }
}
