/*
 * Wraps native pointer values in typed reference classes, so an equation handle cannot be passed
 * where a variable, term or solver handle is expected. Each wrapper holds one pointer-sized value,
 * where zero means invalid. Clear resets that value to zero. XlpCollection instead uses its name's
 * length as the pointer value.
 */
using System;

namespace BelneLia.Ethylene.Maths.Xlp
{
    public abstract class XlpPointer
    {
        /// <summary>
        /// Zero marks "no handle"; both Valid and Clear rely on this.
        /// </summary>
        private nint _pointer;

        public bool Valid { get { return _pointer != IntPtr.Zero; } }

        internal XlpPointer(nint pointer) { _pointer = pointer; }

        internal nint Pointer { get { return _pointer; } }

        internal void Clear() { _pointer = IntPtr.Zero; }
    }

    // Equations
    public class XlpEquation : XlpPointer
    {
        internal XlpEquation(nint pointer) : base(pointer) { }
    }

    // Variables
    public class XlpVariable : XlpPointer
    {
        internal XlpVariable(nint pointer) : base(pointer) { }
    }

    // Terms
    public abstract class XlpTerm : XlpPointer
    {
        internal XlpTerm(nint pointer) : base(pointer) { }
    }

    public class XlpLinearTerm : XlpTerm
    {
        internal XlpLinearTerm(nint pointer) : base(pointer) { }
    }

    public class XlpNonlinearTerm : XlpTerm
    {
        internal XlpNonlinearTerm(nint pointer) : base(pointer) { }
    }

    // References returned after creating: 
    // a solver, a builder and a manager instance
    public class XlpSolverReference : XlpPointer
    {
        internal XlpSolverReference(nint pointer) : base(pointer) { }
    }

    public class XlpBuilderReference : XlpPointer
    {
        internal XlpBuilderReference(nint pointer) : base(pointer) { }
    }

    public class XlpManagerReference : XlpPointer
    {
        internal XlpManagerReference(nint pointer) : base(pointer) { }
    }

    // Collections
    public class XlpCollection : XlpPointer
    {
        private string _name;

        /// <summary>
        /// A null or empty name gives pointer zero, so Valid is false; a name such as "ab" gives
        /// pointer 2.
        /// </summary>
        internal XlpCollection(string name) 
            : base(string.IsNullOrEmpty(name) ? IntPtr.Zero : (IntPtr)name.Length) 
        { 
            _name = name; 
        }

        internal string Name 
        { 
            // Returns null after Clear has zeroed the pointer, although _name itself is still
            // kept.
            get 
            { 
                return Pointer == IntPtr.Zero ? null : _name; 
            } 
        }
    }
}
