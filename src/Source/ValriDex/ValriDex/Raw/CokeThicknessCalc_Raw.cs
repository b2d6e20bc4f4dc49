using System;
using System.Collections.Generic;
using BelneLia.ProcessTools.Maths;

namespace BelneLia.Ethylene.Furnace
{
    // computes coke thickness from TMT by evaluating the
    // tube metal temperature correlation at a specified coke value
    public class CokeThicknessCalc
    {
        private double _tubeMetalTemperature, _tubeMetalTemperatureBias;
        private CorrelationFormula _formula;
        private List<double> _inputs;
        public double CalculateTubeMetalTemperature(double coke)
        {
            double result = double.NaN;
            if (_inputs != null)
            {
                double saved = _inputs[4];
                try
                {
                    _inputs[4] = coke;
                    _formula.Owner.SetData(_inputs);
                    result = _formula.Value() - (_tubeMetalTemperature - _tubeMetalTemperatureBias);
                }
                finally
                {
                    _inputs[4] = saved;
                }
            }
            return result;
        }
        public CokeThicknessCalc(FurnaceInput furnace, double tubeMetalTemperature)
        {
            _tubeMetalTemperature = tubeMetalTemperature;
            _tubeMetalTemperatureBias = furnace.TubeMetalTemperatureBias;
            _formula = furnace.Correlations.Correlation(1); // J/D
            _inputs = furnace.Spyro;
        }
        public CokeThicknessCalc(CorrelationFormulaSet correlations, List<double> inputs, double tubeMetalTemperature, double tubeMetalTemperatureBias)
        {
            _tubeMetalTemperature = tubeMetalTemperature;
            _tubeMetalTemperatureBias = tubeMetalTemperatureBias;
            _formula = correlations.Correlation(1); // J/D
            _inputs = inputs;
        }
        // calculate coke thickness from current tube metal temperature
        public static double CalculateCokeThicknessForTubeMetalTemperature(FurnaceInput furnace, double tubeMetalTemperature)
        {
            return CalculateCokeThicknessForTubeMetalTemperature(furnace.Correlations, furnace.Spyro, tubeMetalTemperature, furnace.TubeMetalTemperatureBias);
        }
        // calculate coke thickness from current tube metal temperature
        public static double CalculateCokeThicknessForTubeMetalTemperature(CorrelationFormulaSet correlations, List<double> inputs, double tubeMetalTemperature, double tubeMetalTemperatureBias)
        {
            // create calculation helper
            CokeThicknessCalc calc = new CokeThicknessCalc(correlations, inputs, tubeMetalTemperature, tubeMetalTemperatureBias);
            // need to find the root of the tube metal temperature
            double x1 = 0.0; // TMT residual with no coke
            double x2 = 1.0 / 1000.0; // first guess at maximum coke, will try and expand from there
            double fx1, fx2;
            double max = correlations.Maximum[4]; // maximum allowed coke value
            // evaluate TMT residual when there is no coke
            fx1 = calc.CalculateTubeMetalTemperature(x1);
            // if actually a perfect match then all done
            if (fx1 == 0.0)
            {
                return x1;
            }
            // if no coke would increase the projected TMT there is no solution
            if (fx1 > 0.0)
            {
                return double.NaN;
            }
            // do a few root expansions
            for (int i = 0; i < 10; i++)
            {
                // evalaute TMT residual at chosen coke thickness
                fx2 = calc.CalculateTubeMetalTemperature(x2);
                // if same sign increase the range in case we missed
                if (fx1 * fx2 > 0.0)
                {
                    // if already at maximum give up trying and use it
                    if (x2 == max)
                    {
                        return max;
                    }
                    // unknown to the right of zero fail
                    if (i == 9)
                    {
                        return double.NaN;
                    }
                    // expand range for next iteration, remember lower value
                    x1 = x2;
                    x2 = Math.Min(2.0 * x2, max);
                }
                else
                {
                    break;
                }
            }
            // find root of correlation J/D = (Tt + bias)
            RootBrent brent = new RootBrent();
            brent.Tolerance = 1.0e-6;
            return brent.FindRoot(calc.CalculateTubeMetalTemperature, x1, x2);
        }
    }
}
