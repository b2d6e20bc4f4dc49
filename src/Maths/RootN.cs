using System;

namespace BelneLia.ProcessTools.Maths
{
    /// <summary>
    /// Minimisation of a function of several variables without derivatives (Powell's direction set method)
    /// </summary>
    public class RootN
    {
        private const double _tiny = 1.0E-25;

        private double _tolerance = 1.0E-8;
        private int _iterationLimit = 200;
        private RootBrent _brent = new RootBrent();
        private Action<double, int, double[]> _progress;

        /// <summary>
        /// Maximum number of Powell iterations (each is a line search along every direction)
        /// </summary>
        public int IterationLimit
        {
            get { return _iterationLimit; }
            set { _iterationLimit = value; }
        }

        /// <summary>
        /// Fractional tolerance on the function value: Powell stops when an iteration lowers the
        /// function by less than this fraction
        /// </summary>
        public double Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        /// <summary>
        /// The one dimensional minimiser used for the line searches; set its Tolerance and IterationLimit
        /// </summary>
        public RootBrent Brent
        {
            get { return _brent; }
        }

        /// <summary>
        /// Called after every iteration with the function value, the iteration number (from 1) and
        /// the current point
        /// </summary>
        public Action<double, int, double[]> Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        /// <summary>
        /// Minimises f by Powell's method starting from x, stopping when the Tolerance is met or after
        /// IterationLimit iterations
        /// </summary>
        /// <param name="f">The function to minimise</param>
        /// <param name="x">The starting point; on return the best point found</param>
        /// <returns>The value of f at x</returns>
        public double Powell(Func<double[], double> f, double[] x)
        {
            int n = x.Length;
            double[,] directions = new double[n, n];
            double[] direction = new double[n];
            double[] start = (double[])x.Clone();
            double[] extrapolated = new double[n];
            double[] trial = new double[n];
            double value = f(x);
            double previous, before, extrapolatedValue, biggestDrop, t;
            int biggest;

            for (int i = 0; i < n; i++)
            {
                directions[i, i] = 1.0;
            }
            for (int iteration = 1; ; iteration++)
            {
                previous = value;
                biggest = 0;
                biggestDrop = 0;
                // Line search along every direction, remembering the one with the largest decrease
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        direction[j] = directions[j, i];
                    }
                    before = value;
                    value = LineMinimise(f, x, direction, trial, value);
                    if (before - value > biggestDrop)
                    {
                        biggestDrop = before - value;
                        biggest = i;
                    }
                }
                if (_progress != null)
                {
                    _progress(value, iteration, x);
                }
                if (2.0 * (previous - value) <= _tolerance * (Math.Abs(previous) + Math.Abs(value)) + _tiny
                    || iteration >= _iterationLimit)
                {
                    return value;
                }
                // Extrapolated point and average direction moved
                for (int j = 0; j < n; j++)
                {
                    extrapolated[j] = 2.0 * x[j] - start[j];
                    direction[j] = x[j] - start[j];
                    start[j] = x[j];
                }
                extrapolatedValue = f(extrapolated);
                if (extrapolatedValue < previous)
                {
                    t = 2.0 * (previous - 2.0 * value + extrapolatedValue) * Square(previous - value - biggestDrop)
                        - biggestDrop * Square(previous - extrapolatedValue);
                    if (t < 0)
                    {
                        // Move to the minimum along the new direction and let it replace the direction
                        // of largest decrease
                        before = value;
                        value = LineMinimise(f, x, direction, trial, value);
                        if (value < before)
                        {
                            for (int j = 0; j < n; j++)
                            {
                                directions[j, biggest] = directions[j, n - 1];
                                directions[j, n - 1] = direction[j];
                            }
                        }
                    }
                }
            }
        }

        private static double Square(double x)
        {
            return x * x;
        }

        /// <summary>
        /// Moves x to the minimum of f along direction, scales direction to the step taken
        /// and returns the function value there (no move when the search finds nothing lower)
        /// </summary>
        private double LineMinimise(Func<double[], double> f, double[] x, double[] direction, double[] trial, double value)
        {
            int n = x.Length;
            double minimum;
            double step = _brent.Minimise(delegate(double s)
                {
                    for (int j = 0; j < n; j++)
                    {
                        trial[j] = x[j] + s * direction[j];
                    }
                    return f(trial);
                }, 0.0, 1.0, out minimum);

            if (!(minimum < value))
            {
                step = 0;
                minimum = value;
            }
            for (int j = 0; j < n; j++)
            {
                direction[j] *= step;
                x[j] += direction[j];
            }
            return minimum;
        }
    }
}
