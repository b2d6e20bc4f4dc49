using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using BelneLia.Ethylene.Furnace.Properties;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Maths.Xlp
{
    /// <summary>
    /// Wrapper class around C++ functions.
    /// </summary>
    public static class XlpConnector
    {
        /// <summary>
        /// Converts from the enum value to the string format understandable by XlpAdaptor
        /// </summary>
        /// <param name="type">Non-linear term type</param>
        /// <returns>String value of this nonlinear term type</returns>
        /// <exception cref="System.ArgumentException">
        /// The type passed is not an XlpNonlinearType enumeration
        /// </exception>
        internal static string NonLinearTermTypeString(XlpNonLinearType type)
        {
            switch (type)
            {
                case XlpNonLinearType.Exp:
                    return "EXPX";
                case XlpNonLinearType.Log:
                    return "LNX";
                case XlpNonLinearType.Product:
                    return "XPROD";
                default:
                    throw new System.ArgumentException(Resources.InvalidNonLinearTermType, "type");
            }
        }

        internal static class UnsafeNativeMethods
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void SetDebugFile(string debugFile);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr InitModelManager();
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr GetModelBuilder(IntPtr modelManager);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ReleaseModelManager(IntPtr modelManager);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void SetModelTitle(IntPtr modelManager, string title);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddVariable(IntPtr modelBuilder, string varName, double initialValue, double lowBound, double highBound);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeVariable(IntPtr variable, double initialValue, double lowBound, double highBound);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeVariableStatus(IntPtr variable, int status);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeVariableBounds(IntPtr variable, double lowBound, double highBound);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddObjectiveEquation(IntPtr modelBuilder, string eqName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddEquationRhs(IntPtr modelBuilder, string eqName, double rhs);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddEquationLERhs(IntPtr modelBuilder, string eqName, double rhs);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddEquationGERhs(IntPtr modelBuilder, string eqName, double rhs);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddLinearTerm(IntPtr modelBuilder, string eqName, string varName, double coefficient);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeLinearTerm(IntPtr linearTerm, double coefficient);

            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddNonLinearTerm1(
                IntPtr modelBuilder,
                string equationName,
                string type,
                string variableName,
                double coefficient);

            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddNonLinearTerm2(
                IntPtr modelBuilder,
                string equationName,
                string type,
                string variableName1,
                string variableName2,
                double coefficient);

            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr AddNonLinearTerms(
                IntPtr modelBuilder,
                string equationName,
                string type,
                string variableNames,
                double coefficient);

            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeNonLinearTerm(IntPtr nonLinearTerm, double coefficient);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeEquationRhs(IntPtr equation, double rhs);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void AddCollection(IntPtr modelManager, string collectionName, int direction);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void AddVariableToCollection(IntPtr modelManager, IntPtr modelBuilder, string collectionName, string variableName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void BuildComplete(IntPtr modelManager);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void RenderAlgebraic(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void RenderHeading(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void RenderDisplay(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void RenderDisplayByRow(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void RenderDisplayByColumn(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void SaveToFile(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void LoadFromFile(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void SaveMpsFile(IntPtr modelManager, string fileName);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern IntPtr GetSolverInterface();
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverXpressInit(IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverInit(IntPtr solver, string systemDir, string workDir);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverSetting(IntPtr solver, string setting, string value);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverSet(IntPtr modelManager, IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverCmdInit(IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverCmdReset(IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverCmdXslpSolve(IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern int SolverRelease(IntPtr solver);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern double EquationValue(IntPtr equation);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeEquationValue(IntPtr equation, double value);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern double VariableValue(IntPtr variable);
            
            [SuppressUnmanagedCodeSecurity]
            [DllImport(@"ATXnlpAdaptor.dll", CharSet = CharSet.Ansi)]
            internal static extern void ChangeVariableValue(IntPtr variable, double value);
        }

        /// <summary>
        /// Sets the file for debugging files
        /// </summary>
        /// <param name="debugFile">Path and filename for the debug file</param>
        public static void SetDebugFile(string debugFile)
        {
            UnsafeNativeMethods.SetDebugFile(debugFile);
        }

        /// <summary>
        /// Creates a new variable in the model
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="name">Name of the new variable</param>
        /// <param name="min">Minimum value for the variable</param>
        /// <param name="max">Maximum value for the variable</param>
        /// <param name="defaultValue">Initial value for this variable</param>
        /// <returns>Variable reference of the created variable</returns>
        public static XlpVariable AddVariable(
            XlpBuilderReference builder,
            string name,
            double min,
            double max,
            double defaultValue)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr variableReference =
                UnsafeNativeMethods.AddVariable(builder.Pointer, name, defaultValue, Math.Min(min, max), Math.Max(min, max));

            return new XlpVariable(variableReference);
        }

        /// <summary>
        /// Change the value and bounds for a specific variable
        /// </summary>
        /// <param name="variable">Reference to a variable</param>
        /// <param name="min">Minimum value for the variable</param>
        /// <param name="max">Maximum value for the variable</param>
        /// <param name="defaultValue">Initial value for this variable</param>
        public static void ChangeVariable(XlpVariable variable, double min, double max, double defaultValue)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            UnsafeNativeMethods.ChangeVariable(variable.Pointer, defaultValue, Math.Min(min, max), Math.Max(min, max));
        }

        /// <summary>
        /// Changes the variable bounds
        /// </summary>
        /// <param name="variable">Reference to a variable</param>
        /// <param name="min">Minimum value for the variable</param>
        /// <param name="max">Maximum value for the variable</param>
        public static void ChangeVariableBounds(XlpVariable variable, double min, double max)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            UnsafeNativeMethods.ChangeVariableBounds(variable.Pointer, Math.Min(min, max), Math.Max(min, max));
        }

        /// <summary>
        /// Add a nonlinear term to the model.
        /// If the equations doesn't exists it will be created.
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="equationName">Name of the equation in which the term will be added</param>
        /// <param name="type">Type of the nonlinear term</param>
        /// <param name="variableName">Name of the variable for the term</param>
        /// <param name="coefficient">Coefficient for the term</param>
        /// <returns>Nonlinear term reference for the created term</returns>
        public static XlpNonlinearTerm AddNonlinearTerm1(
            XlpBuilderReference builder,
            string equationName,
            XlpNonLinearType type,
            string variableName,
            double coefficient)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr termReference =
                UnsafeNativeMethods.AddNonLinearTerm1(builder.Pointer, equationName, NonLinearTermTypeString(type), variableName, coefficient);
            
            return new XlpNonlinearTerm(termReference);
        }

        /// <summary>
        /// Add a nonlinear term to the model.
        /// If the equations doesn't exists it will be created.
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="equationName">Name of the equation in which the term will be added</param>
        /// <param name="type">Type of the nonlinear term</param>
        /// <param name="variableName1">Name of the variable 1 for the term</param>
        /// <param name="variableName2">Name of the variable 2 for the term</param>
        /// <param name="coefficient">Coefficient for the term</param>
        /// <returns>Nonlinear term reference for the created term</returns>
        public static XlpNonlinearTerm AddNonlinearTerm2(
            XlpBuilderReference builder,
            string equationName,
            XlpNonLinearType type,
            string variableName1,
            string variableName2,
            double coefficient)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr termReference =
                UnsafeNativeMethods.AddNonLinearTerm2(builder.Pointer, equationName, NonLinearTermTypeString(type), variableName1, variableName2, coefficient);
            
            return new XlpNonlinearTerm(termReference);
        }

        /// <summary>
        /// Add a nonlinear term to the model.
        /// If the equations doesn't exists it will be created.
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="equationName">Name of the equation in which the term will be added</param>
        /// <param name="type">Type of the nonlinear term</param>
        /// <param name="variableNames">Name of the variables for the PROD operator nonlinear term</param>
        /// <param name="coefficient">Coefficient for the term</param>
        /// <returns>Nonlinear term reference for the created term</returns>
        public static XlpNonlinearTerm AddNonlinearTerms(
            XlpBuilderReference builder,
            string equationName,
            XlpNonLinearType type,
            string variableNames,
            double coefficient)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr termReference =
                UnsafeNativeMethods.AddNonLinearTerms(builder.Pointer, equationName, NonLinearTermTypeString(type), variableNames, coefficient);
            
            return new XlpNonlinearTerm(termReference);
        }

        /// <summary>
        /// Add an equation to the model
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="name">Name of the equation</param>
        /// <param name="rightHandSide">Right hand side value for the equation</param>
        /// <returns>Equation reference of the created equation</returns>
        public static XlpEquation AddEquation(XlpBuilderReference builder, string name, double rightHandSide)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr eqReference = UnsafeNativeMethods.AddEquationRhs(builder.Pointer, name, rightHandSide);
            return new XlpEquation(eqReference);
        }

        /// <summary>
        /// Add a greater equal equation to the model
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="name">Name of the equation</param>
        /// <param name="rightHandSide">Right hand side value for the equation</param>
        /// <returns>Equation reference of the created equation</returns>
        public static XlpEquation AddGEEquation(XlpBuilderReference builder, string name, double rightHandSide)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr eqReference = UnsafeNativeMethods.AddEquationGERhs(builder.Pointer, name, rightHandSide);
            return new XlpEquation(eqReference);
        }

        /// <summary>
        /// Add a less equal equation to the model
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="name">Name of the equation</param>
        /// <param name="rightHandSide">Right hand side value for the equation</param>
        /// <returns>Equation reference of the created equation</returns>
        public static XlpEquation AddLEEquation(XlpBuilderReference builder, string name, double rightHandSide)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr eqReference = UnsafeNativeMethods.AddEquationLERhs(builder.Pointer, name, rightHandSide);
            return new XlpEquation(eqReference);
        }

        /// <summary>
        /// Add the objective equation to the model.
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="name">Name of the equation</param>
        /// <returns>Equation reference of the created equation</returns>
        public static XlpEquation AddObjectiveEquation(XlpBuilderReference builder, string name)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr eqReference = UnsafeNativeMethods.AddObjectiveEquation(builder.Pointer, name);
            return new XlpEquation(eqReference);
        }

        /// <summary>
        /// Adds a linear term to the model.
        /// </summary>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="equationName">Name of the equation in which the term will be added</param>
        /// <param name="variableName">Name of the variable in the term</param>
        /// <param name="coefficient">Coefficient for the term</param>
        /// <returns>Linear term reference for the created term</returns>
        public static XlpLinearTerm AddLinearTerm(
            XlpBuilderReference builder,
            string equationName,
            string variableName,
            double coefficient)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            IntPtr termReference = UnsafeNativeMethods.AddLinearTerm(builder.Pointer, equationName, variableName, coefficient);
            return new XlpLinearTerm(termReference);
        }

        /// <summary>
        /// Changes the term reference to a new value
        /// </summary>
        /// <param name="term">Reference of the term to be changed</param>
        /// <param name="coefficient">New coefficient for the term</param>
        public static void ChangeTerm(XlpTerm term, double coefficient)
        {
            if (term == null)
            {
                throw new ArgumentNullException("term");
            }

            if (term is XlpLinearTerm)
            {
                UnsafeNativeMethods.ChangeLinearTerm(term.Pointer, coefficient);
            }
            else
            {
                UnsafeNativeMethods.ChangeNonLinearTerm(term.Pointer, coefficient);
            }
        }

        /// <summary>
        /// Changes the equation right hand side value
        /// </summary>
        /// <param name="equation">Reference of the equation to be changed</param>
        /// <param name="newValue">New value for the rhs</param>
        public static void ChangeRightHandSide(XlpEquation equation, double newValue)
        {
            if (equation == null)
            {
                throw new ArgumentNullException("equation");
            }

            UnsafeNativeMethods.ChangeEquationRhs(equation.Pointer, newValue);
        }

        /// <summary>
        /// Gets the variable value directly from Xpress
        /// </summary>
        /// <param name="variable">Variable Reference</param>
        /// <returns>Variable value</returns>
        public static double VariableValue(XlpVariable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            return UnsafeNativeMethods.VariableValue(variable.Pointer);
        }

        /// <summary>
        /// Changes the variable value specified by the variable reference
        /// </summary>
        /// <param name="variable">Reference to a variable</param>
        /// <param name="newValue">Variable new value</param>
        public static void ChangeVariableValue(XlpVariable variable, double newValue)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            UnsafeNativeMethods.ChangeVariableValue(variable.Pointer, newValue);
        }

        /// <summary>
        /// Change the variable status
        /// </summary>
        /// <param name="variable">Reference to the variable to be changed</param>
        /// <param name="type">Variable type</param>
        public static void ChangeVariableStatus(XlpVariable variable, NlpVariableType type)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }

            switch (type)
            {
                case NlpVariableType.Independent:
                    UnsafeNativeMethods.ChangeVariableStatus(variable.Pointer, 1);
                    break;
                case NlpVariableType.Free:
                    UnsafeNativeMethods.ChangeVariableStatus(variable.Pointer, 2);
                    break;
                case NlpVariableType.Fixed:
                    UnsafeNativeMethods.ChangeVariableStatus(variable.Pointer, 3);
                    break;
            }
        }

        /// <summary>
        /// Gets the equation value directly from Xpress
        /// </summary>
        /// <param name="equation">Equation Reference</param>
        /// <returns>Equation value</returns>
        public static double EquationValue(XlpEquation equation)
        {
            if (equation == null)
            {
                throw new ArgumentNullException("equation");
            }

            return UnsafeNativeMethods.EquationValue(equation.Pointer);
        }

        /// <summary>
        /// Changes the equation value specified by the equation reference
        /// </summary>
        /// <param name="equation">Reference to a equation</param>
        /// <param name="newValue">Equation new value</param>
        public static void ChangeEquationValue(XlpEquation equation, double newValue)
        {
            if (equation == null)
            {
                throw new ArgumentNullException("equation");
            }

            UnsafeNativeMethods.ChangeEquationValue(equation.Pointer, newValue);
        }

        /// <summary>
        /// Completes the model build operation and prepares the model for optimization
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        public static void BuildComplete(XlpManagerReference manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            UnsafeNativeMethods.BuildComplete(manager.Pointer);
        }

        /// <summary>
        /// This file contains an algebraic description of the model
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="fileName">Path and filename to store the generated file</param>
        public static void RenderAlgebraic(XlpManagerReference manager, string fileName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            File.Delete(fileName);
            UnsafeNativeMethods.RenderAlgebraic(manager.Pointer, fileName);
        }

        /// <summary>
        /// Sets the title for the current model
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="title">Title of the current model</param>
        public static void SetModelTitle(XlpManagerReference manager, string title)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            UnsafeNativeMethods.SetModelTitle(manager.Pointer, title);
        }

        /// <summary>
        /// Returns a reference to the XLP Adaptor solver interface
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Note that thsi function must be callaed after clicking on the build complete button,
        /// because, at that point, the solver interace has been created by XLP-Objects.
        /// </remarks>
        public static XlpSolverReference GetSolverReference()
        {
            IntPtr solverReference = UnsafeNativeMethods.GetSolverInterface();
            return new XlpSolverReference(solverReference);
        }

        /// <summary>
        /// Gets a reference to the XLP model manager
        /// </summary>
        /// <returns>Reference to the model manager</returns>
        public static XlpManagerReference GetManagerReference()
        {
            IntPtr builderReference = UnsafeNativeMethods.InitModelManager();
            return new XlpManagerReference(builderReference);
        }

        /// <summary>
        /// Gets a reference to the XLP model builder
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <returns>Reference to the model builder</returns>
        public static XlpBuilderReference GetBuilderReference(XlpManagerReference manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            IntPtr modelReference = UnsafeNativeMethods.GetModelBuilder(manager.Pointer);
            return new XlpBuilderReference(modelReference);
        }

        /// <summary>
        /// Releases the model manger and builder references
        /// </summary>
        /// <param name="manager">Reference to the model manager to release</param>
        /// <param name="builder">Reference to the model builder to release</param>
        public static void ReleaseManagerBuilderReference(XlpManagerReference manager, XlpBuilderReference builder)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            UnsafeNativeMethods.ReleaseModelManager(manager.Pointer);
            manager.Clear();
            builder.Clear();
        }

        /// <summary>
        /// Releases the solver reference
        /// </summary>
        /// <param name="solver">Reference to the solver interface to release</param>
        public static void ReleaseSolverReference(XlpSolverReference solver)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }

            UnsafeNativeMethods.SolverRelease(solver.Pointer);
            solver.Clear();
        }

        /// <summary>
        /// Translates a returning code into an string representation
        /// </summary>
        /// <param name="code">Error code to translate</param>
        /// <returns>Returns a human readable string containing a default message</returns>
        public static string ErrorMessage(int code)
        {
            switch (code)
            {
                case 0:
                    return null;

                case -2:
                    return Resources.XlpSolverReference;

                case -3:
                    return Resources.XlpSolverXprsLicence;

                case -4:
                    return Resources.XlpSolverXslpException;

                case 1:
                    return Resources.XlpSolverXslpFailed;

                case 2:
                    return Resources.XlpSolverXslpException1;

                case 3:
                    return Resources.XlpSolverNotBounded;

                case 4:
                    return Resources.XlpSolverNotFeasible;

                case 5:
                    return Resources.XlpSolverIterationLimit;

                case 6:
                    return Resources.XlpSolverNlpNotFeasible;

                case 7:
                    return Resources.XlpSolverNlpIterationLimit;

                default:
                    return Resources.XlpSolverNlpError;
            }
        }

        /// <summary>
        /// Initializes the xpliant interface
        /// </summary>
        /// <param name="solver">Reference to the solver interface</param>
        /// <param name="systemDir">APC system directory</param>
        /// <param name="workDir">User APC simulation directory</param>
        /// <param name="initXpress">Specifies whether or not initialize the xpress server</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverInit(XlpSolverReference solver, string systemDir, string workDir, bool initXpress)
        {
            return SolverInit(solver, systemDir, workDir, initXpress, "");
        }

        public static int SolverInit(XlpSolverReference solver, string systemDir, string workDir, bool initXpress, string rankID)
        {
            int error = 0;
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }

            if (initXpress)
            {
                //Initialize Xpress object
                if ((error = UnsafeNativeMethods.SolverXpressInit(solver.Pointer)) != 0)
                {
                    return error;
                }

                if (rankID.Length > 0)
                {
                    if ((error = UnsafeNativeMethods.SolverSetting(solver.Pointer, "RANKID", rankID)) != 0)
                    {
                        return error;
                    }
                }
            }

            error = UnsafeNativeMethods.SolverInit(solver.Pointer, systemDir, workDir);
            return error;
        }

        /// <summary>
        /// Sets custom settings into the optimization engine
        /// </summary>
        /// <param name="solver">Reference to the solver interface</param>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverSetting(XlpSolverReference solver, string name, string value)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }
            
            return UnsafeNativeMethods.SolverSetting(solver.Pointer, name, value);
        }

        /// <summary>
        /// Executes the command .Reset
        /// </summary>
        /// <param name="solver">Reference to the solver interface</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverCmdReset(XlpSolverReference solver)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }

            return UnsafeNativeMethods.SolverCmdReset(solver.Pointer);
        }

        /// <summary>
        /// Sets the recently initiated solver object into current Model Manager
        /// and adds the linear programming objective to Xpress
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="solver">Reference to the solver interface</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverSet(XlpManagerReference manager, XlpSolverReference solver)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }
            
            return UnsafeNativeMethods.SolverSet(manager.Pointer, solver.Pointer);
        }

        /// <summary>
        /// Executes the command .Init
        /// </summary>
        /// <param name="solver">Reference to the solver interface</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverCmdInit(XlpSolverReference solver)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }

            return UnsafeNativeMethods.SolverCmdInit(solver.Pointer);
        }

        /// <summary>
        /// Executes the command .XSLP Solve
        /// </summary>
        /// <param name="solver">Reference to the solver interface</param>
        /// <returns>Returns 0 (ERR_OK) in success or a specific error code value</returns>
        public static int SolverCmdXslpSolve(XlpSolverReference solver)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver");
            }

            return UnsafeNativeMethods.SolverCmdXslpSolve(solver.Pointer);
        }

        /// <summary>
        /// Saves the current model in in Mathematical Programming System format
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="fileName">Path and filename to store the generated MPS file</param>
        public static void SaveMpsFile(XlpManagerReference manager, string fileName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            UnsafeNativeMethods.SaveMpsFile(manager.Pointer, fileName);
        }

        /// <summary>
        /// Saves the current model in a binary file
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="fileName">Path and filename to store the binary file</param>
        public static void SaveToFile(XlpManagerReference manager, string fileName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            UnsafeNativeMethods.SaveToFile(manager.Pointer, fileName);
        }

        /// <summary>
        /// Loads a previously saved model from a binary file
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="fileName">Path and name of the source binary file</param>
        public static void LoadFromFile(XlpManagerReference manager, string fileName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            UnsafeNativeMethods.LoadFromFile(manager.Pointer, fileName);
        }
        
        /// <summary>
        /// Adds a collection to the current model in XLP. The collection is the list of
        /// variables and equations in XLP that we are interested in monitoring.
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="collectionName">Name for the collection to be added</param>
        /// <param name="direction">Direction for the collection (0 - inputs, 1 - outputs)</param>
        /// <returns></returns>
        public static XlpCollection AddCollection(XlpManagerReference manager, string collectionName, int direction)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            UnsafeNativeMethods.AddCollection(manager.Pointer, collectionName, direction);
            return new XlpCollection(collectionName);
        }

        /// <summary>
        /// Adds a variable to the current model collection in XLP. The collection is the
        /// list of variables and equations in XLP that we are interested in monitoring.
        /// </summary>
        /// <param name="manager">Reference to the model manager</param>
        /// <param name="builder">Reference to the model builder</param>
        /// <param name="collection">Collection to add the variable into</param>
        /// <param name="variableName">Name of the variable to add</param>
        public static void AddVariableToCollection(XlpManagerReference manager, XlpBuilderReference builder, XlpCollection collection, string variableName)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            UnsafeNativeMethods.AddVariableToCollection(manager.Pointer, builder.Pointer, collection.Name, variableName);
        }
    }
}
