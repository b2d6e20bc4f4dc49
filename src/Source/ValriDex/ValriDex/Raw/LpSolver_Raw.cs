using BelneLia.Common.Library;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Maths.Xlp;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace BelneLia.Ethylene.Furnace
{
	// create a new Xpress instance each time, always loads the config and location dll so no dependence on the outer config file
	class LpSolver : XlpSolver
	{
		private IMessage _log;
		public LpSolver(IMessage log, string title)
			: base(title)
		{
			_log = log;
			Configuration config = ConfigurationManager.OpenExeConfiguration(Support.Location(Assembly.GetExecutingAssembly()));
			KeyValueConfigurationCollection sections = ((AppSettingsSection)config.GetSection("solverSettings")).Settings;
			foreach (KeyValueConfigurationElement pair in sections)
			{
				Settings.Add(pair.Key, pair.Value);
			}
		}
		public IMessage Log
		{
			get
			{
				return _log;
			}
			set
			{
				_log = value;
			}
		}
		public bool Solve(bool debug)
		{
			// record the mps file when debugging
			if (debug)
			{
				string path = DBSupport.TemporaryFile("EthyleneFurnace.mps");
				SaveMpsFile(path);
			}
			string error = XlpConnector.ErrorMessage(Solve());
			if (!String.IsNullOrEmpty(error))
			{
				_log.Log(MessageType.Error, error);
				return false;
			}
			else
				return true;
		}
		public void DumpFile(string fileName)
		{
			foreach (string line in File.ReadAllLines(fileName))
			{
				_log.Log(MessageType.Information, line);
			}
		}
		// dump the algebraic file
		public void Dump(string fileName)
		{
			if (String.IsNullOrEmpty(fileName))
				fileName = DBSupport.TemporaryFile("ValriDex.txt");
			RenderAlgebraic(fileName);
			DumpFile(fileName);
		}
	}
}
