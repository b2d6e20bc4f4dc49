using System;

namespace BelneLia.ProcessTools.Maths
{
    /// <summary>
    /// Brent's methods in one dimension: a root finder (bisection, secant and inverse quadratic
    /// interpolation) and a line minimiser (golden section and parabolic interpolation)
    /// </summary>
    public class RootBrent
    {
        private const double _epsilon = 2.2204460492503131E-16;
        private const double _golden = 0.3819660112501051;
        private const double _goldenRatio = 1.618033988749895;
        private const double _tiny = 1.0E-20;
        private const double _growLimit = 100.0;

        private double _tolerance = 1.0E-8;
        private int _iterationLimit = 100;

        /// <summary>
        /// Convergence tolerance: for FindRoot the absolute tolerance on x, for Minimise the
        /// fractional tolerance on x
        /// </summary>
        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        /// <summary>
        /// Maximum number of iterations of FindRoot and Minimise
        /// </summary>
        public int IterationLimit
        {
            get { return _iterationLimit; }
            set { _iterationLimit = value; }
        }

        /// <summary>
        /// Finds a root of f between x1 and x2, where f(x1) and f(x2) have opposite signs (or one is zero)
        /// </summary>
        /// <param name="f">The function whose root is wanted</param>
        /// <param name="x1">One end of the bracket</param>
        /// <param name="x2">The other end of the bracket</param>
        /// <returns>The root, or NaN when the root is not bracketed or IterationLimit is reached</returns>
        public double FindRoot(Func<double, double> f, double x1, double x2)
        {
            double a = x1;
            double b = x2;
            double c = x2;
            double d = 0;
            double e = 0;
            double fa = f(a);
            double fb = f(b);
            double fc;
            double p, q, r, s, tol1, xm, min1, min2;

            if (fa == 0)
            {
                return a;
            }
            if (fb == 0)
            {
                return b;
            }
            if ((fa > 0 && fb > 0) || (fa < 0 && fb < 0) || double.IsNaN(fa) || double.IsNaN(fb))
            {
                return double.NaN;
            }
            fc = fb;
            for (int iteration = 0; iteration < _iterationLimit; iteration++)
            {
                if ((fb > 0 && fc > 0) || (fb < 0 && fc < 0))
                {
                    // Root lies between a and b: make c the other end of the bracket
                    c = a;
                    fc = fa;
                    e = d = b - a;
                }
                if (Math.Abs(fc) < Math.Abs(fb))
                {
                    // Keep b the best estimate
                    a = b;
                    b = c;
                    c = a;
                    fa = fb;
                    fb = fc;
                    fc = fa;
                }
                tol1 = 2.0 * _epsilon * Math.Abs(b) + 0.5 * _tolerance;
                xm = 0.5 * (c - b);
                if (Math.Abs(xm) <= tol1 || fb == 0)
                {
                    return b;
                }
                if (Math.Abs(e) >= tol1 && Math.Abs(fa) > Math.Abs(fb))
                {
                    // Try inverse quadratic interpolation (secant when only two points differ)
                    s = fb / fa;
                    if (a == c)
                    {
                        p = 2.0 * xm * s;
                        q = 1.0 - s;
                    }
                    else
                    {
                        q = fa / fc;
                        r = fb / fc;
                        p = s * (2.0 * xm * q * (q - r) - (b - a) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }
                    if (p > 0)
                    {
                        q = -q;
                    }
                    p = Math.Abs(p);
                    min1 = 3.0 * xm * q - Math.Abs(tol1 * q);
                    min2 = Math.Abs(e * q);
                    if (2.0 * p < Math.Min(min1, min2))
                    {
                        // Accept interpolation
                        e = d;
                        d = p / q;
                    }
                    else
                    {
                        // Interpolation failed, use bisection
                        d = xm;
                        e = d;
                    }
                }
                else
                {
                    // Bounds decreasing too slowly, use bisection
                    d = xm;
                    e = d;
                }
                a = b;
                fa = fb;
                if (Math.Abs(d) > tol1)
                {
                    b += d;
                }
                else
                {
                    b += xm >= 0 ? tol1 : -tol1;
                }
                fb = f(b);
            }
            return double.NaN;
        }

        /// <summary>
        /// Finds a minimum of f: first brackets a minimum going downhill from the points a and b,
        /// then closes in on it with Brent's method. Stops at IterationLimit with the best point found.
        /// </summary>
        /// <param name="f">The function to minimise</param>
        /// <param name="a">First starting point</param>
        /// <param name="b">Second starting point, different from a</param>
        /// <param name="minimum">The value of f at the returned point</param>
        /// <returns>The x at which f is least</returns>
        public double Minimise(Func<double, double> f, double a, double b, out double minimum)
        {
            double c;
            double fa, fb, fc;

            Bracket(f, ref a, ref b, out c, out fa, out fb, out fc);
            if (fc < fb)
            {
                // Still going downhill at IterationLimit: the far point is the best found
                minimum = fc;
                return c;
            }
            return Minimise(f, a, b, c, fb, out minimum);
        }

        /// <summary>
        /// Golden section steps with parabolic extrapolation (limited to _growLimit) until
        /// a, b, c bracket a minimum: f(b) is not more than f(a) and f(c)
        /// </summary>
        private void Bracket(Func<double, double> f, ref double a, ref double b, out double c,
            out double fa, out double fb, out double fc)
        {
            double r, q, u, ulim, fu, swap;

            fa = f(a);
            fb = f(b);
            if (fb > fa)
            {
                // Go downhill from a to b
                swap = a;
                a = b;
                b = swap;
                swap = fa;
                fa = fb;
                fb = swap;
            }
            c = b + _goldenRatio * (b - a);
            fc = f(c);
            for (int iteration = 0; fb > fc && iteration < _iterationLimit; iteration++)
            {
                r = (b - a) * (fb - fc);
                q = (b - c) * (fb - fa);
                u = b - ((b - c) * q - (b - a) * r)
                    / (2.0 * Math.Max(Math.Abs(q - r), _tiny) * (q - r >= 0 ? 1.0 : -1.0));
                ulim = b + _growLimit * (c - b);
                if ((b - u) * (u - c) > 0)
                {
                    // Parabolic u between b and c
                    fu = f(u);
                    if (fu < fc)
                    {
                        a = b;
                        b = u;
                        fa = fb;
                        fb = fu;
                        return;
                    }
                    else if (fu > fb)
                    {
                        c = u;
                        fc = fu;
                        return;
                    }
                    u = c + _goldenRatio * (c - b);
                    fu = f(u);
                }
                else if ((c - u) * (u - ulim) > 0)
                {
                    // Parabolic u between c and its limit
                    fu = f(u);
                    if (fu < fc)
                    {
                        b = c;
                        c = u;
                        u = c + _goldenRatio * (c - b);
                        fb = fc;
                        fc = fu;
                        fu = f(u);
                    }
                }
                else if ((u - ulim) * (ulim - c) >= 0)
                {
                    // Limit parabolic u to its maximum
                    u = ulim;
                    fu = f(u);
                }
                else
                {
                    // Reject parabolic u, use default magnification
                    u = c + _goldenRatio * (c - b);
                    fu = f(u);
                }
                a = b;
                b = c;
                c = u;
                fa = fb;
                fb = fc;
                fc = fu;
            }
        }

        /// <summary>
        /// Brent's minimisation within the bracket ax, bx, cx (f(bx) = fbx is below f(ax) and f(cx))
        /// </summary>
        private double Minimise(Func<double, double> f, double ax, double bx, double cx, double fbx, out double minimum)
        {
            double a = Math.Min(ax, cx);
            double b = Math.Max(ax, cx);
            double x = bx;
            double w = bx;
            double v = bx;
            double fx = fbx;
            double fw = fbx;
            double fv = fbx;
            double d = 0;
            double e = 0;
            double xm, tol1, tol2, p, q, r, etemp, u, fu;

            for (int iteration = 0; iteration < _iterationLimit; iteration++)
            {
                xm = 0.5 * (a + b);
                tol1 = _tolerance * Math.Abs(x) + _tiny;
                tol2 = 2.0 * tol1;
                if (Math.Abs(x - xm) <= tol2 - 0.5 * (b - a))
                {
                    break;
                }
                if (Math.Abs(e) > tol1)
                {
                    // Trial parabolic fit through x, v, w
                    r = (x - w) * (fx - fv);
                    q = (x - v) * (fx - fw);
                    p = (x - v) * q - (x - w) * r;
                    q = 2.0 * (q - r);
                    if (q > 0)
                    {
                        p = -p;
                    }
                    q = Math.Abs(q);
                    etemp = e;
                    e = d;
                    if (Math.Abs(p) >= Math.Abs(0.5 * q * etemp) || p <= q * (a - x) || p >= q * (b - x))
                    {
                        // Not acceptable: golden section step into the larger segment
                        e = x >= xm ? a - x : b - x;
                        d = _golden * e;
                    }
                    else
                    {
                        d = p / q;
                        u = x + d;
                        if (u - a < tol2 || b - u < tol2)
                        {
                            d = xm - x >= 0 ? tol1 : -tol1;
                        }
                    }
                }
                else
                {
                    e = x >= xm ? a - x : b - x;
                    d = _golden * e;
                }
                u = Math.Abs(d) >= tol1 ? x + d : x + (d >= 0 ? tol1 : -tol1);
                fu = f(u);
                if (fu <= fx)
                {
                    if (u >= x)
                    {
                        a = x;
                    }
                    else
                    {
                        b = x;
                    }
                    v = w;
                    w = x;
                    x = u;
                    fv = fw;
                    fw = fx;
                    fx = fu;
                }
                else
                {
                    if (u < x)
                    {
                        a = u;
                    }
                    else
                    {
                        b = u;
                    }
                    if (fu <= fw || w == x)
                    {
                        v = w;
                        w = u;
                        fv = fw;
                        fw = fu;
                    }
                    else if (fu <= fv || v == x || v == w)
                    {
                        v = u;
                        fv = fu;
                    }
                }
            }
            minimum = fx;
            return x;
        }
    }
}
