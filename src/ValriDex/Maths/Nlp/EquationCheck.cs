/*
 * Analyses the structure of a nonlinear equation set and reports on a solved one. ReportSquare
 * pairs equations with free variables in repeated passes and lists what stays unmatched.
 * ReportOnSolution builds an HTML-like report of bounds, solved values and linked formulas. The
 * Dump methods write the same values as tab-separated text, and PimsCheckout scripts an external
 * program and collects what it prints. Every report opens and closes sections in matched pairs and
 * ends with DocumentEnd before Show or Save. Matrix keeps an equation-by-variable incidence table
 * whose active block shrinks as entries are removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Maths.Nlp
{
    /// <summary>
    /// Its only state is the constant separator and the static colour names below.
    /// </summary>
    [Serializable()]
    public static class EquationCheck
    {
        /// <summary>
        /// Splits a name into a grouping prefix and the rest. PrefixOn cuts at its first
        /// occurrence, and the solution report groups internal variables and equations by that
        /// prefix.
        /// </summary>
        public const string Separator = "_";

        /// <summary>
        /// Sets clamped and fixed variables aside, then pairs equations with free variables in two
        /// phases, each repeated until a pass changes nothing. Whatever is left over is listed as
        /// unmatched, and a non-empty errors list is appended verbatim in a preformatted block.
        /// </summary>
        public static void ReportSquare(string title, NlpEquationSet equations, IList<string> errors)
        {
            Report _report = new Report();
            // Incidence table of the whole set. Entries are removed from it alongside the working
            // lists during clamping, fixing and the first matching phase.
            Matrix _matrix = new Matrix(equations);

            _report.DocumentBegin(title);

            // These are the working sets still to be matched; items leave them as they are
            // reported.
            List<NlpEquation> _equations = new List<NlpEquation>();
            List<NlpVariable> _variables = new List<NlpVariable>();

            _report.SectionBegin(Furnace.Properties.Resources.ClampedVariables);
            // A variable whose bounds are equal has no freedom, so it is reported and kept out of
            // the free list; all others start as free.
            foreach (NlpVariable var in equations.Variables.Values)
            {
                if (var.Minimum == var.Maximum)
                {
                    _report.Text(var.Name + " ");
                    _matrix.Remove(var);
                }
                else
                {
                    _variables.Add(var);
                }
            }
            foreach (NlpEquation eq in equations.Equations.Values)
            {
                _equations.Add(eq);
            }
            _report.SectionEnd();

            _report.SectionBegin(Furnace.Properties.Resources.FixedVariables);
            // Walks backwards so RemoveAt does not shift entries not yet visited. Fixed-type
            // variables leave the free list even when their bounds differ.
            for (int i = _variables.Count - 1; i >= 0; i--)
            {
                if (_variables[i].Type == NlpVariableType.Fixed)
                {
                    _report.Text(_variables[i].Name + " ");
                    _matrix.Remove(_variables[i]);
                    _variables.RemoveAt(i);
                }
            }
            _report.SectionEnd();

            _report.SectionBegin(Furnace.Properties.Resources.EquationsDefiningVariables);

            // Each pass scans every remaining equation, and another pass runs only if this one
            // removed something. A removal can leave another equation with a single free variable.
            bool found = true;
            int pass = 1;
            while (found)
            {
                found = false;

                // Backwards for the same RemoveAt reason. Removals early in a pass already change
                // what later equations of the same pass see.
                for (int i = _equations.Count - 1; i >= 0; i--)
                {
                    NlpEquation equation = _equations[i];
                    NlpVariable single = null;
                    bool multiple = false;
                    // Finds the distinct free variables of the equation: repeated references to
                    // the current single are skipped by the ReferenceEquals test, and the scan
                    // stops at a second distinct one. Example: terms x*y and 2*x with only x free
                    // give single = x and multiple = false.
                    foreach (NlpEquationTerm term in equation.Terms)
                    {
                        for (int j = 0; j < term.Count; j++)
                        {
                            NlpVariable variable = term[j];
                            if (Object.ReferenceEquals(variable, single))
                            {
                                continue;
                            }

                            if (_variables.Contains(variable))
                            {
                                if (single == null)
                                {
                                    single = variable;
                                }
                                else
                                {
                                    multiple = true;
                                    break;
                                }
                            }
                        }

                        // Leaves the term loop as well once a second free variable is found.
                        if (multiple)
                            break;
                    }

                    // multiple false means zero or one free variable, and both cases use up the
                    // equation.
                    if (!multiple)
                    {
                        if (single == null)
                        {
                            // The pass heading is opened on the first finding only, so a pass that
                            // finds nothing adds no section; it is closed after the for loop.
                            if (!found)
                            {
                                _report.SectionBegin(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.AnalysisPass, pass));
                            }
                            // No free variable is left, so every variable it uses is already
                            // determined; the equation is reported as overspecified and dropped.
                            _report.Text(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.EquationOverspecified, equation.Name));
                            _report.Break();
                            _equations.RemoveAt(i);
                            _matrix.Remove(equation);
                            found = true;
                        }
                        else
                        {
                            if (!found)
                            {
                                _report.SectionBegin(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.AnalysisPass, pass));
                            }
                            // Exactly one free variable: the equation is taken to define it, and
                            // both leave the working lists and the matrix.
                            _report.Text(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.EquationDefines, equation.Name, single.Name));
                            _report.Break();
                            _equations.RemoveAt(i);
                            _variables.Remove(single);
                            _matrix.Remove(equation);
                            _matrix.Remove(single);
                            found = true;
                        }
                    }
                }

                if (found)
                {
                    _report.SectionEnd();
                }

                // Numbers the pass headings; the last pass is the one that found nothing.
                pass++;
            }
            _report.SectionEnd();

            // Lists remaining equations whose terms hold no variable still in the free list; the
            // argument 1 numbers this list.
            _report.SectionBegin(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.OverspecifiedEquations, 1));
            foreach (NlpEquation equation in _equations)
            {
                // only stays true until a free variable is seen; the if (only) guard then skips
                // the remaining terms.
                bool only = true;
                foreach (NlpEquationTerm term in equation.Terms)
                {
                    if (only)
                    {
                        for (int j = 0; j < term.Count; j++)
                        {
                            if (_variables.Contains(term[j]))
                            {
                                only = false;
                                break;
                            }
                        }
                    }
                }

                if (only)
                {
                    _report.Text(equation.Name + " ");
                }
            }
            _report.SectionEnd();

            _report.SectionBegin(Furnace.Properties.Resources.VariablesSpecifiedByEquations);

            // Second phase, from the variable side: a free variable referenced exactly once across
            // all remaining equations is settled by that equation.
            found = true;
            pass = 1;
            while (found)
            {
                found = false;

                for (int i = _variables.Count - 1; i >= 0; i--)
                {
                    NlpVariable variable = _variables[i];
                    NlpEquation eq = null;
                    int count = 0;

                    // count tallies every occurrence, not every equation. A variable used in two
                    // terms of one equation, as x in x + x*y, gets 2 and is not matched in that
                    // pass.
                    foreach (NlpEquation equation in _equations)
                    {
                        foreach (NlpEquationTerm term in equation.Terms)
                        {
                            for (int j = 0; j < term.Count; j++)
                            {
                                if (Object.ReferenceEquals(term[j], variable))
                                {
                                    eq = equation;
                                    count++;
                                }
                            }
                        }
                    }

                    if (count == 1)
                    {
                        if (!found)
                        {
                            _report.SectionBegin(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.AnalysisPass, pass));
                        }
                        _report.Text(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.VariablesDefinedByEquation, variable.Name, eq.Name));
                        _report.Break();
                        // Removing the equation can leave other variables with a single
                        // occurrence, which the next pass picks up. The Matrix is not updated in
                        // this phase.
                        _equations.Remove(eq);
                        _variables.RemoveAt(i);
                        found = true;
                    }
                }

                if (found)
                {
                    _report.SectionEnd();
                }

                pass++;
            }
            _report.SectionEnd();

            // Same test as the first list, applied to what the second phase left.
            _report.SectionBegin(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.OverspecifiedEquations, 2));
            foreach (NlpEquation equation in _equations)
            {
                bool only = true;
                foreach (NlpEquationTerm term in equation.Terms)
                {
                    if (only)
                    {
                        for (int j = 0; j < term.Count; j++)
                        {
                            if (_variables.Contains(term[j]))
                            {
                                only = false;
                                break;
                            }
                        }
                    }
                }

                if (only)
                {
                    _report.Text(equation.Name + " ");
                }
            }
            _report.SectionEnd();

            // Whatever neither phase paired, with the counts shown in the sub-headings.
            _report.SectionBegin(Furnace.Properties.Resources.Unmatched);

            _report.SectionBegin(Furnace.Properties.Resources.Variables + " (" + _variables.Count.ToString(CultureInfo.CurrentCulture) + ")");
            foreach (NlpVariable variable in _variables)
            {
                _report.Text(variable.Name + " ");
            }
            _report.SectionEnd();

            _report.SectionBegin(Furnace.Properties.Resources.Equations + " (" + _equations.Count.ToString(CultureInfo.CurrentCulture) + ")");
            foreach (NlpEquation equation in _equations)
            {
                _report.Text(equation.Name + " ");
            }
            _report.SectionEnd();

            _report.SectionEnd();

            if (errors != null && errors.Count > 0)
            {
                _report.SectionBegin(Furnace.Properties.Resources.PIMSInformation);
                // Raw element written through the report's XmlWriter so each message keeps its
                // layout; it is closed before SectionEnd.
                _report.XmlWriter.WriteStartElement("pre");
                foreach (String error in errors)
                {
                    _report.Text(error);
                    _report.NewLine();
                }
                _report.XmlWriter.WriteEndElement();
                _report.SectionEnd();
            }

            _report.DocumentEnd();

            _report.Show();
        }

        /// <summary>
        /// Writes variables and then equations as tab-separated rows on the debug channel, and
        /// returns without output when log is null. Each variable row is its ToString followed by
        /// the solved value in G4 format, four significant digits, so 123456 gives 1.235E+05.
        /// </summary>
        public static void Dump(Furnace.IMessage log, NlpEquationSet equationSet, Xlp.XlpSolver solver)
        {
            if (log == null)
            {
                return;
            }
            log.Log(Furnace.MessageType.Debug, "Variable\tMinimum\tMaximum\tDefault\tScale\tSolved");
            foreach (NlpVariable variable in equationSet.Variables.Values)
            {
                log.Log(Furnace.MessageType.Debug, variable.ToString() + "\t" + variable.VariableValue(solver).ToString("G4", CultureInfo.CurrentCulture));
            }
            log.Log(Furnace.MessageType.Debug, "Equation\tActual\tFormula");
            foreach (NlpEquation equation in equationSet.Equations.Values)
            {
                string details = equation.ToString();
                // Splices the evaluated value in after the equation name. ToString is expected to
                // hold at least one tab, with the name before the first tab and the rest starting
                // with it. Example: "E1\t2*x" with value 3 gives "E1\t3\t2*x".
                int index = details.IndexOf('\t');
                log.Log(Furnace.MessageType.Debug, details.Substring(0, index) + "\t" + equation.EquationValue(solver).ToString("G4", CultureInfo.CurrentCulture) + details.Substring(index));
            }
        }

        /// <summary>
        /// Same table as the log overload, written to fileName. File.CreateText creates or
        /// overwrites the file, and the using block closes it even if an evaluation throws.
        /// </summary>
        public static void Dump(string fileName, NlpEquationSet equationSet, Xlp.XlpSolver solver)
        {
            using (StreamWriter sw = File.CreateText(fileName))
            {
                sw.WriteLine("Variable\tMinimum\tMaximum\tDefault\tScale\tSolved");
                foreach (NlpVariable variable in equationSet.Variables.Values)
                {
                    sw.WriteLine(variable.ToString() + "\t" + variable.VariableValue(solver).ToString("G4", CultureInfo.CurrentCulture));
                }
                sw.WriteLine("Equation\tActual\tFormula");
                foreach (NlpEquation equation in equationSet.Equations.Values)
                {
                    string details = equation.ToString();
                    int index = details.IndexOf('\t');
                    sw.WriteLine(details.Substring(0, index) + "\t" + equation.EquationValue(solver).ToString("G4", CultureInfo.CurrentCulture) + details.Substring(index));
                }
            }
        }

        /// <summary>
        /// Header row whose column order must match the cells written by AddVariableRow.
        /// </summary>
        static void AddVariableHeading(Report report)
        {
            report.RowBegin();
            report.HeadLeft(Furnace.Properties.Resources.Variable);
            report.Head(Furnace.Properties.Resources.Minimum);
            report.Head(Furnace.Properties.Resources.Maximum);
            report.Head(Furnace.Properties.Resources.Default);
            report.Head(Furnace.Properties.Resources.Scale);
            report.Head(Furnace.Properties.Resources.Solved);
            report.Head(Furnace.Properties.Resources.UsedIn);
            report.RowEnd();
        }

        /// <summary>
        /// CSS colour names used as cell backgrounds: error for failed equation checks, high and
        /// low for a variable at a bound, fixed for equal bounds, warning for a default far from
        /// the solved value.
        /// </summary>
        static string _colourError = "Plum";
        static string _colourHigh = "LightBlue";
        static string _colourLow = "LightPink";
        static string _colourFixed = "Silver";
        static string _colourWarning = "LightYellow";

        /// <summary>
        /// Styles the currently open element. Equal bounds are tested first, then each bound with a
        /// 1e-10 tolerance. Example: bounds 0..10 with value 5e-11 gives the low colour, while
        /// value 5 adds no style.
        /// </summary>
        static void AddVariableBackgroundColour(Report report, NlpVariable variable, double value)
        {
            if (variable.Maximum == variable.Minimum)
            {
                report.Style("background-color:" + _colourFixed + ";");
            }
            else if (value <= variable.Minimum + 1e-10)
            {
                report.Style("background-color:" + _colourLow + ";");
            }
            else if (value >= variable.Maximum - 1e-10)
            {
                report.Style("background-color:" + _colourHigh + ";");
            }
        }

        /// <summary>
        /// Checks value against LeftHandSide by equation type: Objective always passes, Equal needs
        /// a difference under 1e-10, the inequality types compare directly, and any other type
        /// fails. additionalStyle follows the error colour, or is written alone when the check
        /// passes and it is not empty.
        /// </summary>
        static void AddEquationBackgroundColour(Report report, NlpEquation equation, double value, string additionalStyle)
        {
            bool ok;
            switch (equation.Type)
            {
                case NlpEquationType.Objective:
                    ok = true;
                    break;
                case NlpEquationType.Equal:
                    ok = Math.Abs(value - equation.LeftHandSide) < 1e-10;
                    break;
                case NlpEquationType.GreaterOrEqual:
                    ok = value <= equation.LeftHandSide;
                    break;
                case NlpEquationType.LessOrEqual:
                    ok = value >= equation.LeftHandSide;
                    break;
                default:
                    ok = false;
                    break;
            }

            if (!ok)
            {
                report.Style("background-color:" + _colourError + ";" + additionalStyle);
            }
            else if (!String.IsNullOrEmpty(additionalStyle))
            {
                report.Style(additionalStyle);
            }
        }

        /// <summary>
        /// Writes one row in the column order of AddVariableHeading. The name cell defines anchor
        /// V_name, the target of the #V_ links written by formulas and by the set check.
        /// </summary>
        static void AddVariableRow(Report report, NlpVariable variable, object tagFilter, Xlp.XlpSolver solver)
        {
            double value = variable.VariableValue(solver);
            string comma = "";

            report.RowBegin();
            report.HeadLeftBegin();
            report.LinkDefine(variable.Name, "V_" + variable.Name);
            report.HeadEnd();
            report.Cell(variable.Minimum.ToString("G4", CultureInfo.CurrentCulture));
            report.Cell(variable.Maximum.ToString("G4", CultureInfo.CurrentCulture));
            report.CellBegin();
            // Marks the default when its relative difference from the solved value exceeds 5e-5.
            // Example: default 100 and value 100.02 give 0.02/200.02, about 1e-4, so the cell is
            // marked.
            if (Math.Abs((variable.Default - value)/(variable.Default + value)) > 5e-5)
            {
                // An attribute must come before any content of the element, so this stays directly
                // after CellBegin.
                report.XmlWriter.WriteAttributeString("style", "background-color:" + _colourWarning + ";");
            }
            report.Text(variable.Default.ToString("G4", CultureInfo.CurrentCulture));
            report.CellEnd();
            report.Cell(variable.Scaling.ToString("G4", CultureInfo.CurrentCulture));
            report.CellBegin();
            AddVariableBackgroundColour(report, variable, value);
            report.Text(value.ToString("G4", CultureInfo.CurrentCulture));
            report.CellEnd();

            report.CellBegin();
            report.Style("font-size:75%;");
            // Comma-separated list of the equations that use the variable; the one whose Defines
            // is this variable is bold. Each name is coloured by its own check and linked to
            // E_name only without a filter or when its Tag is that same object, because == on
            // object compares references.
            foreach (NlpEquation used in variable.GetUsedIn().Values)
            {
                report.Text(comma);
                comma = ", ";
                if (Object.ReferenceEquals(used.Defines, variable))
                {
                    report.XmlWriter.WriteStartElement("b");
                    AddEquationBackgroundColour(report, used, used.EquationValue(solver), "");
                    if (tagFilter == null || tagFilter == used.Tag)
                    {
                        report.LinkTo(used.Name, "#E_" + used.Name);
                    }
                    else
                    {
                        report.Text(used.Name);
                    }
                    report.XmlWriter.WriteEndElement();
                }
                else
                {
                    report.XmlWriter.WriteStartElement("span");
                    AddEquationBackgroundColour(report, used, used.EquationValue(solver), "");
                    if (tagFilter == null || tagFilter == used.Tag)
                    {
                        report.LinkTo(used.Name, "#E_" + used.Name);
                    }
                    else
                    {
                        report.Text(used.Name);
                    }
                    report.XmlWriter.WriteEndElement();
                }
            }
            report.CellEnd();

            report.RowEnd();
        }

        /// <summary>
        /// Characters that may belong to a variable name inside a formula. + and - count too, so
        /// "a+b" forms a single run.
        /// </summary>
        static bool IsValidNameChar(char ch)
        {
            return Char.IsLetterOrDigit(ch) || ch == '_' || ch == '+' || ch == '-';
        }

        /// <summary>
        /// Returns the text before the first separator, or null when there is none. Example: "AB_c"
        /// gives "AB", and "_c" gives an empty string rather than null.
        /// </summary>
        static string PrefixOn(string text)
        {
            int index = text.IndexOf(Separator);
            if (index < 0)
            {
                return null;
            }

            return text.Substring(0, index);
        }

        /// <summary>
        /// Default title, no file so the report is shown, no messages, footer on, no tag filter.
        /// </summary>
        public static void ReportOnSolution(NlpEquationSet equationSet, Xlp.XlpSolver solver)
        {
            ReportOnSolution(Furnace.Properties.Resources.Solution, null, equationSet, null, true, null, solver);
        }

        /// <summary>
        /// Builds the report in this order: optional checks, variables as inputs, outputs and
        /// internal, equations grouped by name prefix with linked formulas, new messages, extra
        /// files. It then shows the report or saves it to fileName. A tagFilter keeps only items
        /// whose Tag is that same object, and links to filtered-out items become plain text.
        /// </summary>
        public static void ReportOnSolution(string title, string fileName, NlpEquationSet equationSet, IList<string> errors, bool includeFooter, object tagFilter, Xlp.XlpSolver solver, params string[] additional)
        {
            // Names of variables already placed in a table, so the Internal part skips them;
            // because keys are names, two variables sharing a name count once.
            SortedList variableUsed = new SortedList();

	        if (errors == null)
	        {
		        errors = new List<string>();
	        }
	        // Only messages added after this point are printed, so entries passed in are not
	        // repeated.
	        int initialErrors = errors.Count;

	        Report report = new Report();
	        report.IncludeFooter = includeFooter;

	        report.DocumentBegin(title);

            // The set-wide check runs only for an unfiltered report; its links use the same #V_
            // and #E_ anchors as the tables.
            if (tagFilter == null)
            {
                report.SectionBegin(Furnace.Properties.Resources.Checks);

                report.Para(string.Format(CultureInfo.CurrentCulture, Furnace.Properties.Resources.TotalEquationSetContains, equationSet.Variables.Count, equationSet.Collections.Count.ToString(CultureInfo.CurrentCulture), equationSet.Equations.Count.ToString(CultureInfo.CurrentCulture)));
                report.BulletBegin();
                equationSet.Check(report, "#V_", "#E_", false);
                report.BulletEnd();

                report.SectionEnd();
            }

	        report.SectionBegin(Furnace.Properties.Resources.Variables);
	        // Pass 0 takes collections whose Direction is Input and pass 1 all others; empty
	        // collections get no section. A variable in several collections gets a row in each but
	        // is recorded once.
	        for (int s = 0; s < 2; s++)
	        {
		        report.SectionBegin(s == 0 ? Furnace.Properties.Resources.Inputs : Furnace.Properties.Resources.Outputs);
		        foreach (NlpDictionary dict in equationSet.Collections.Values)
		        {
                    if (tagFilter == null || tagFilter == dict.Tag)
                    {
                        if ((dict.Direction == NlpDictionary.TransferDirection.Input) == (s == 0) && dict.Count > 0)
                        {
                            report.SectionBegin(dict.Name);
                            report.TableBegin();
                            AddVariableHeading(report);
                            foreach (NlpVariable variable in dict.Values)
                            {
                                if (!variableUsed.ContainsKey(variable.Name))
                                {
                                    variableUsed.Add(variable.Name, variable);
                                }
                                AddVariableRow(report, variable, tagFilter, solver);
                            }
                            report.TableEnd();
                            report.SectionEnd();
                        }
                    }
		        }
		        report.SectionEnd();
	        }

	        // Groups every variable not yet listed by its name prefix. The first unlisted variable
	        // of a group opens its section, and the inner loop fills the whole group and marks its
	        // members used, so the outer loop skips them and each group appears once.
	        report.SectionBegin(Furnace.Properties.Resources.Internal);
	        foreach (NlpVariable variable in equationSet.Variables.Values)
	        {
                if (tagFilter == null || tagFilter == variable.Tag)
                {
                    if (!variableUsed.ContainsKey(variable.Name))
                    {
                        string prefixOn = PrefixOn(variable.Name);

                        report.SectionBegin(prefixOn == null ? Furnace.Properties.Resources.Other : prefixOn);
                        if (prefixOn != null)
                        {
                            // Adding the separator keeps prefix AB from matching a name such as
                            // ABC_x.
                            prefixOn += Separator;
                        }
                        report.TableBegin();

                        AddVariableHeading(report);

                        foreach (NlpVariable sub in equationSet.Variables.Values)
                        {
                            if (tagFilter == null || tagFilter == sub.Tag)
                            {
                                if (!variableUsed.ContainsKey(sub.Name))
                                {
                                    // A null prefix gathers names with no separator; otherwise
                                    // names must start with the prefix plus separator.
                                    if (prefixOn == null && sub.Name.IndexOf(Separator) < 0 || prefixOn != null && sub.Name.StartsWith(prefixOn))
                                    {
                                        AddVariableRow(report, sub, tagFilter, solver);
                                        variableUsed.Add(sub.Name, sub);
                                    }
                                }
                            }
                        }

                        report.TableEnd();
                        report.SectionEnd();
                    }
                }
	        }
	        report.SectionEnd();
	        report.SectionEnd();

	        report.SectionBegin(Furnace.Properties.Resources.Equations);
	        // Prefixes that already have a section; null stands for names without a separator, and
	        // List.Contains accepts it.
	        List<string> prefixesOn = new List<string>();
	        foreach (NlpEquation eq in equationSet.Equations.Values)
	        {
                if (tagFilter == null || tagFilter == eq.Tag)
                {
                    string prefixOn = PrefixOn(eq.Name);

                    if (!prefixesOn.Contains(prefixOn))
                    {
                        prefixesOn.Add(prefixOn);

                        report.SectionBegin(prefixOn == null ? Furnace.Properties.Resources.Other : prefixOn);
                        if (prefixOn != null)
                        {
                            prefixOn += Separator;
                        }

                        report.TableBegin();

                        report.RowBegin();
                        report.HeadLeft(Furnace.Properties.Resources.Equation);
                        report.Head(Furnace.Properties.Resources.Scaling);
                        report.Head(Furnace.Properties.Resources.Solved);
                        report.Head(Furnace.Properties.Resources.Formula);
                        report.RowEnd();

                        foreach (NlpEquation sub in equationSet.Equations.Values)
                        {
                            if (tagFilter == null || tagFilter == sub.Tag)
                            {
                                // For the null group an equation qualifies when it has no
                                // separator or has one at the very start.
                                if (prefixOn == null && sub.Name.IndexOf(Separator) <= 0 || prefixOn != null && sub.Name.StartsWith(prefixOn))
                                {
                                    report.RowBegin();
                                    report.HeadLeft(sub.Name);
                                    report.CellBegin();
                                    report.Style("white-space:nowrap;");
                                    // The scaling cell carries anchor E_name, the target of the
                                    // #E_ links in variable rows.
                                    report.LinkDefine(sub.Scaling.ToString("G4", CultureInfo.CurrentCulture), "E_" + sub.Name);
                                    report.CellEnd();

                                    report.CellBegin();
                                    // Adds the coefficients of constant terms (Count 0) to
                                    // EquationValue before colouring and display. Example: value 4
                                    // with a constant term 1 shows 5.
                                    double value = sub.EquationValue(solver);
                                    foreach (NlpEquationTerm term in sub.Terms)
                                    {
                                        if (term.Count == 0)
                                        {
                                            value += term.Coefficient;
                                        }
                                    }
                                    AddEquationBackgroundColour(report, sub, value, "white-space:nowrap;");
                                    report.Text(value.ToString("G4", CultureInfo.CurrentCulture));
                                    report.CellEnd();

                                    report.CellBegin();
                                    report.XmlWriter.WriteAttributeString("style", "font-size:smaller;");
                                    string formula = sub.Formula;
                                    // Splits the formula into maximal runs of name characters and
                                    // of other characters. Example: "x + y" yields x, space, +,
                                    // space, y.
                                    for (int start = 0; start < formula.Length; )
                                    {
                                        bool valid = IsValidNameChar(formula[start]);

                                        int end;
                                        for (end = start + 1; end < formula.Length; end++)
                                        {
                                            if (valid != IsValidNameChar(formula[end]))
                                            {
                                                break;
                                            }
                                        }

                                        string portion = formula.Substring(start, end - start);
                                        start = end;

                                        // A name run is looked up as a variable unless it is a
                                        // lone +, - or _. Runs that name no variable, and all
                                        // other runs, fall through as plain text.
                                        if (valid && (portion.Length > 1 || Char.IsLetterOrDigit(portion[0])))
                                        {
                                            NlpVariable variable;
                                            if (equationSet.Variables.TryGetValue(portion, out variable))
                                            {
                                                // The variable this equation defines is bold, the
                                                // others go in a span; both are coloured by their
                                                // bounds.
                                                if (Object.ReferenceEquals(variable, sub.Defines))
                                                {
                                                    report.XmlWriter.WriteStartElement("b");
                                                    AddVariableBackgroundColour(report, variable, variable.VariableValue(solver));
                                                    if (tagFilter == null || tagFilter == variable.Tag)
                                                    {
                                                        report.LinkTo(portion, "#V_" + portion);
                                                    }
                                                    else
                                                    {
                                                        report.Text(portion);
                                                    }
                                                    report.XmlWriter.WriteEndElement();
                                                }
                                                else
                                                {
                                                    report.XmlWriter.WriteStartElement("span");
                                                    AddVariableBackgroundColour(report, variable, variable.VariableValue(solver));
                                                    if (tagFilter == null || tagFilter == variable.Tag)
                                                    {
                                                        report.LinkTo(portion, "#V_" + portion);
                                                    }
                                                    else
                                                    {
                                                        report.Text(portion);
                                                    }
                                                    report.XmlWriter.WriteEndElement();
                                                }

                                                // Skips the plain-text write below, since the run
                                                // has already been output.
                                                continue;
                                            }
                                        }

                                        report.Text(portion);
                                    }
                                    report.CellEnd();

                                    report.RowEnd();
                                }
                            }
                        }

                        report.TableEnd();
                        report.SectionEnd();
                    }
                }
	        }
	        report.SectionEnd();

	        if (errors != null && errors.Count > initialErrors)
	        {
		        report.SectionBegin(Furnace.Properties.Resources.Messages);
		        report.ParaBegin();
		        for (int i = initialErrors; i < errors.Count; i++)
		        {
			        report.Text(errors[i]);
			        report.Break();
		        }
		        report.ParaEnd();
		        report.SectionEnd();
	        }

	        // Entries are read as (title, path) pairs. A trailing unpaired entry is ignored, and
	        // pairs whose file does not exist are skipped.
	        if (additional != null && additional.Length > 0)
	        {
		        for (int i = 0; i < additional.Length - 1; i += 2)
		        {
			        if (File.Exists(additional[i + 1]))
			        {
				        report.SectionBegin(additional[i]);
				        report.XmlWriter.WriteStartElement("pre");
				        // FileShare.ReadWrite lets the file be read while another process still
				        // has it open for writing; WriteString escapes its content.
				        using (TextReader sr = new StreamReader(File.Open(additional[i + 1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				        {
					        report.XmlWriter.WriteString(sr.ReadToEnd());
				        }
				        report.XmlWriter.WriteEndElement();
				        report.SectionEnd();
			        }
		        }
	        }

	        report.DocumentEnd();

	        // No file name shows the report; otherwise it is saved to that file.
	        if (String.IsNullOrEmpty(fileName))
	        {
		        report.Show();
	        }
	        else
	        {
		        report.Save(fileName);
	        }
        }

        /// <summary>
        /// Runs the program at oomfPath on the model file, scripting it through standard input, and
        /// appends every line it prints to info.
        /// </summary>
        public static void PimsCheckout(string xlpFileName, string oomfPath, IList<string> info)
        {
            using (Process p = new Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                // The program's folder is added to PATH for the child only. The working folder is
                // the model's, which is why the script names the model by file name alone.
                p.StartInfo.EnvironmentVariables["PATH"] = p.StartInfo.EnvironmentVariables["PATH"] + ";" + Path.GetDirectoryName(oomfPath);
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(xlpFileName);
                p.StartInfo.FileName = oomfPath;

                p.Start();
                p.StandardInput.WriteLine("load lib \"xlpadap\"");
                p.StandardInput.WriteLine("add block b1 as xlpadap(\"model=" + Path.GetFileName(xlpFileName) + "\")");
                p.StandardInput.WriteLine("solver DMO");
                p.StandardInput.WriteLine("analyze dof");
                p.StandardInput.WriteLine("analyze var");
                p.StandardInput.WriteLine("print summary");
                p.StandardInput.WriteLine("solve");
                p.StandardInput.WriteLine("quit");
                // Closing standard input ends the script for the child.
                p.StandardInput.Close();

                // Waits at most 10 seconds; the read loop then runs until the output stream ends,
                // whether or not the wait timed out.
                p.WaitForExit(10000);
                while (!p.StandardOutput.EndOfStream)
                {
                    string line = p.StandardOutput.ReadLine();
                    info.Add(line);
                }
            }
        }
        
        /// <summary>
        /// Rows and columns follow the order of _equations and _variables. Removal swaps an entry
        /// past the active counts, so only the block of the first _eqCount rows and _varCount
        /// columns is meaningful, while the array keeps its original size.
        /// </summary>
        internal class Matrix
        {
            NlpEquationSet _set;
            /// <summary>
            /// _state[e, v] is true when equation e references variable v in any of its terms.
            /// </summary>
            bool[,] _state;
            List<NlpEquation> _equations;
            List<NlpVariable> _variables;
            /// <summary>
            /// Size of the active block; after every removal the list counts equal these.
            /// </summary>
            int _varCount;
            int _eqCount;

            /// <summary>
            /// Each referenced variable is located with IndexOf in the variable list, so every term
            /// variable must belong to the set.
            /// </summary>
            internal Matrix(NlpEquationSet equations)
            {
                _set = equations;
                _eqCount = _set.Equations.Count;
                _varCount = _set.Variables.Count;
                _equations = new List<NlpEquation>(_eqCount);
                _variables = new List<NlpVariable>(_varCount);
                _state = new bool[_eqCount, _varCount];

                foreach (NlpVariable var in _set.Variables.Values)
                {
                    _variables.Add(var);
                }
                foreach (NlpEquation eq in _set.Equations.Values)
                {
                    _equations.Add(eq);
                    foreach (NlpEquationTerm term in eq.Terms)
                    {
                        for (int position = 0; position < term.Count; position++)
                        {
                            _state[_equations.Count - 1, _variables.IndexOf(term[position])] = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Exchanges two rows and their equations. Only active columns are swapped, since
            /// columns past _varCount are no longer read.
            /// </summary>
            private void SwapEquations(int i, int j)
            {
                if (i == j)
                {
                    return;
                }

                NlpEquation swap = _equations[i];
                _equations[i] = _equations[j];
                _equations[j] = swap;
                for (int vi = 0; vi < _varCount; vi++)
                {
                    bool flag = _state[i, vi];
                    _state[i, vi] = _state[j, vi];
                    _state[j, vi] = flag;
                }
            }

            /// <summary>
            /// Exchanges two columns and their variables, across the active rows only.
            /// </summary>
            private void SwapVariables(int i, int j)
            {
                if (i == j)
                {
                    return;
                }

                NlpVariable swap = _variables[i];
                _variables[i] = _variables[j];
                _variables[j] = swap;
                for (int ei = 0; ei < _eqCount; ei++)
                {
                    bool flag = _state[ei, i];
                    _state[ei, i] = _state[ei, j];
                    _state[ei, j] = flag;
                }
            }

            /// <summary>
            /// Moves the equation to row 0, packs the variables it uses into the leading columns
            /// and returns their count. Example: with uses in columns 2 and 5, column 2 swaps to 0
            /// and column 5 to 1, giving 2.
            /// </summary>
            private int SelectOrigin(NlpEquation equation)
            {
                SwapEquations(_equations.IndexOf(equation), 0);

                int d = 0;
                for (int vi = 0; vi < _varCount; vi++)
                {
                    if (_state[0, vi])
                    {
                        SwapVariables(d++, vi);
                    }
                }
                return d;
            }

            /// <summary>
            /// Drops the equation by swapping it to the last active row and shrinking; an unknown
            /// equation is ignored. Removing from the list end keeps list positions equal to row
            /// indices.
            /// </summary>
            public void Remove(NlpEquation equation)
            {
                int i = _equations.IndexOf(equation);
                if (i >= 0)
                {
                    SwapEquations(i, --_eqCount);
                    _equations.RemoveAt(_eqCount);
                }
            }

            /// <summary>
            /// Same as for equations, for a column; an unknown variable is ignored.
            /// </summary>
            public void Remove(NlpVariable variable)
            {
                int i = _variables.IndexOf(variable);
                if (i >= 0)
                {
                    SwapVariables(i, --_varCount);
                    _variables.RemoveAt(_varCount);
                }
            }

            /// <summary>
            /// After the selected equation in row 0, gathers into rows 1, 2 and onward the
            /// equations that use one of its variables and none outside them; start ends one past
            /// the last gathered row. Example: selected uses x and y, another uses only x, so start
            /// is 2, equals end, and 2 is returned.
            /// </summary>
            public int FindSquare(NlpEquation equation)
            {
                int end = SelectOrigin(equation);
                int start = 1;

                for (int vi = 0; vi < end; vi++)
                {
                    for (int ei = start; ei < _eqCount; ei++)
                    {
                        if (_state[ei, vi])
                        {
                            bool rest = false;
                            // Columns from end onward hold variables that the selected equation
                            // does not use.
                            for (int o = end; o < _varCount; o++)
                            {
                                if (_state[ei, o])
                                {
                                    rest = true;
                                    break;
                                }
                            }

                            if (!rest)
                            {
                                // Gathered rows sit below start and are not scanned again.
                                SwapEquations(ei, start++);
                            }
                        }
                    }
                }

                // if start == end then the remaining equations can unambiguously determine the square
                // if start < end then only the remaining equations and variables are significant
                // if start > end then the square extends beyond the selected equation

                if (end == start)
                {
                    return start;
                }

                if (end < start)
                {
                    return -start;
                }

                return 0;
            }

            /// <summary>
            /// Position in the current order, which FindSquare and the removals rearrange.
            /// </summary>
            internal NlpEquation Equation(int index)
            {
                return _equations[index];
            }

            internal NlpVariable Variable(int index)
            {
                return _variables[index];
            }

            /// <summary>
            /// Removes the leading size rows and columns, such as a square found by FindSquare.
            /// Counting down keeps this correct when the square reaches the end of the active
            /// block: with two active rows and size 2, each row is swapped with itself and removed.
            /// </summary>
            internal void ClearSquare(int size)
            {
                int i;
                for (i = size - 1; i >= 0; i--)
                {
                    SwapEquations(i, --_eqCount);
                    _equations.RemoveAt(_eqCount);
                }
                for (i = size - 1; i >= 0; i--)
                {
                    SwapVariables(i, --_varCount);
                    _variables.RemoveAt(_varCount);
                }
            }
        }
    }
}
