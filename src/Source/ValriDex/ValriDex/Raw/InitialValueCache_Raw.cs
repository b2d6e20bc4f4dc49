/*
 * Keeps three process-wide dictionaries that share caller-chosen id strings: one for initial-value
 * sets, one for NLP equation sets and one for LP solvers. Each Get method creates and stores an
 * empty entry on the first request for an id, and later calls with that id return the same
 * instance, so the state lasts until a Release call.
 */
using System.Collections.Generic;
using BelneLia.ProcessTools.Maths;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Maths.Xlp;

namespace BelneLia.Ethylene.Furnace
{
    // Arbitrarily indexed sets of initial values and nlp equations that can persist between calls
    internal static class InitialValueCache
    {
		/// <summary>
		/// Empties all three caches, and every cached solver is disposed before its dictionary is
		/// cleared.
		/// </summary>
		internal static void Release()
		{
			_cache.Clear();
			_equations.Clear();
			foreach (string key in _solvers.Keys)
			{
				_solvers[key].Dispose();
			}
			_solvers.Clear();
		}
        /// <summary>
        /// Drops the equation set and disposes the solver for one id but keeps its initial values;
        /// an unknown id does nothing.
        /// </summary>
        public static void Release(string id)
        {
			if (_equations.ContainsKey(id))
				_equations.Remove(id);
			if (_solvers.ContainsKey(id))
			{
				_solvers[id].Dispose();
				_solvers.Remove(id);
			}
		}

        public static InitialValueDictionary GetInitialValues(string id)
        {
            if (!_cache.ContainsKey(id))
            {
                _cache.Add(id, new InitialValueDictionary());
            }
            return _cache[id];
        }

        public static NlpEquationSet GetEquationSet(string id)
        {
            if (!_equations.ContainsKey(id))
            {
                _equations.Add(id, new NlpEquationSet());
            }
            return _equations[id];
        }

        /// <summary>
        /// A new solver is created with a null log and with the id as its title.
        /// </summary>
        public static LpSolver GetSolver(string id)
        {
			if (!_solvers.ContainsKey(id))
			{
				_solvers.Add(id, new LpSolver(null, id));
			}
			return _solvers[id];
		}

		private static Dictionary<string, InitialValueDictionary> _cache = new Dictionary<string, InitialValueDictionary>();
        private static Dictionary<string, NlpEquationSet> _equations = new Dictionary<string, NlpEquationSet>();
        private static Dictionary<string, LpSolver> _solvers = new Dictionary<string, LpSolver>();
    }
}
