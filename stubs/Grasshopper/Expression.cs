// Stand-in for the visual-programming host's parameter expressions: numeric formulas in x (Grasshopper.Kernel).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Grasshopper.Kernel
{
    // Recursive-descent evaluator: + - * / ^, unary minus, parentheses, x, pi/π, e and common one- and two-argument functions.
    public class GH_ExpressionParser
    {
        readonly string s; int i; readonly double x;
        GH_ExpressionParser(string s, double x) { this.s = s; this.x = x; }
        /// <summary>
        /// This evaluator is static, takes x as its only variable and returns a double.
        /// Grasshopper's parser is an instance that holds named variables and returns a variant,
        /// and it knows many more functions than the set handled in Atom.
        /// </summary>
        public static double Evaluate(string expression, double x)
        {
            var p = new GH_ExpressionParser(expression, x); double v = p.Sum(); p.Skip();
            if (p.i < p.s.Length) throw new FormatException("Unexpected '" + p.s[p.i] + "' in expression");
            return v;
        }
        void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        bool Eat(char c) { Skip(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }
        double Sum() { double v = Product(); while (true) { if (Eat('+')) v += Product(); else if (Eat('-')) v -= Product(); else return v; } }
        double Product() { double v = Power(); while (true) { if (Eat('*')) v *= Power(); else if (Eat('/')) v /= Power(); else return v; } }
        double Power() { double v = Unary(); return Eat('^') ? Math.Pow(v, Power()) : v; }
        double Unary() => Eat('-') ? -Unary() : Eat('+') ? Unary() : Atom();
        double Atom()
        {
            Skip();
            if (Eat('(')) { double v = Sum(); if (!Eat(')')) throw new FormatException("Missing ')'"); return v; }
            int start = i;
            if (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == 'e' || s[i] == 'E' || ((s[i] == '-' || s[i] == '+') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
            }
            if (i < s.Length && s[i] == 'π') { i++; return Math.PI; }
            while (i < s.Length && char.IsLetter(s[i])) i++;
            string name = s.Substring(start, i - start).ToLowerInvariant();
            if (name == "x") return x;
            if (name == "pi") return Math.PI;
            if (name == "e") return Math.E;
            if (name.Length == 0 || !Eat('(')) throw new FormatException("Unknown symbol '" + name + "'");
            var args = new List<double> { Sum() };
            while (Eat(',')) args.Add(Sum());
            if (!Eat(')')) throw new FormatException("Missing ')'");
            double a = args[0], b = args.Count > 1 ? args[1] : 0;
            switch (name)
            {
                case "sin": return Math.Sin(a); case "cos": return Math.Cos(a); case "tan": return Math.Tan(a);
                case "asin": return Math.Asin(a); case "acos": return Math.Acos(a); case "atan": return Math.Atan(a);
                case "sqrt": return Math.Sqrt(a); case "abs": return Math.Abs(a); case "exp": return Math.Exp(a);
                case "ln": return Math.Log(a); case "log": return Math.Log10(a); case "round": return Math.Round(a);
                case "floor": return Math.Floor(a); case "ceiling": return Math.Ceiling(a);
                case "min": return Math.Min(a, b); case "max": return Math.Max(a, b);
                case "if": return a != 0 ? b : args.Count > 2 ? args[2] : 0;
                default: throw new FormatException("Unknown function '" + name + "'");
            }
        }
    }
}
