using System;
using System.Collections.Generic;
using System.Xml;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The plant database: one XML file beside the assembly, loaded once.
    /// Values are SI; objects refer to each other by name.
    /// </summary>
    public static class ECSupport
    {
        private static readonly List<FurnaceBank> _furnaceBankList = new List<FurnaceBank>();
        private static readonly List<SpyroIOParam> _spyroInputs = new List<SpyroIOParam>();
        private static readonly List<SpyroIOParam> _spyroOutputs = new List<SpyroIOParam>();
        private static readonly int _spyroVersion;
        internal static readonly List<ComponentEntry> Components = new List<ComponentEntry>();
        internal static readonly ComponentList Lumping = new ComponentList();

        static ECSupport()
        {
            XmlDocument document = new XmlDocument();
            document.Load(Support.RelativeFile(typeof(ECSupport).Assembly, "EthylenePlant.Xml"));
            XmlElement root = document.DocumentElement;
            _spyroVersion = XmlConvert.ToInt32(root.GetAttribute("spyroVersion"));
            foreach (XmlElement e in root.SelectNodes("Components/Component"))
            {
                Components.Add(new ComponentEntry(e.GetAttribute("name"), XmlConvert.ToInt32(e.GetAttribute("index")), Number(e, "mw"), (int)Number(e, "minimumVersion", 0.0), 1.0));
            }
            foreach (XmlElement e in root.SelectNodes("Lumping/Lump"))
            {
                ComponentEntry lump = e.HasAttribute("component") ? Find(e.GetAttribute("component"), 1.0) : new ComponentEntry(e.GetAttribute("name"), 0, 0.0, 0, 1.0);
                foreach (XmlElement child in e.SelectNodes("Child"))
                {
                    lump.ChildComponents.Add(Find(child.GetAttribute("component"), Number(child, "fraction")));
                }
                Lumping.Components.Add(lump);
            }
            ReadParameters(root.SelectNodes("SpyroInputs/Param"), _spyroInputs);
            ReadParameters(root.SelectNodes("SpyroOutputs/Param"), _spyroOutputs);
            Dictionary<string, FurnaceType> types = new Dictionary<string, FurnaceType>();
            foreach (XmlElement e in root.SelectNodes("FurnaceType"))
            {
                types.Add(e.GetAttribute("name"), new FurnaceType(Number(e, "minFlowrate"), Number(e, "maxFlowrate"), Number(e, "endOfLifeFlowrate"), Number(e, "defaultCITemp"), Number(e, "minSteamHC"), Number(e, "maxSteamHC")));
            }
            Dictionary<string, RegressionDataSet> regressions = new Dictionary<string, RegressionDataSet>();
            foreach (XmlElement e in root.SelectNodes("RegressionDataSet"))
            {
                XmlElement correlations = (XmlElement)e.SelectSingleNode("Correlations");
                ControlFunction control = new ControlFunction(e.GetAttribute("control"), UnitSetNamed(e.GetAttribute("controlUnitSet")));
                regressions.Add(e.GetAttribute("name"), new RegressionDataSet(correlations == null ? null : correlations.OuterXml, control, Number(e, "controlMin"), Number(e, "controlMax"), Number(e, "defaultControl"), Number(e, "defaultSteamHCRatio")));
            }
            foreach (XmlElement e in root.SelectNodes("FurnaceBank"))
            {
                _furnaceBankList.Add(new FurnaceBank(e, types, regressions));
            }
        }

        /// <summary>
        /// Gets the furnace banks of the plant.
        /// </summary>
        public static List<FurnaceBank> FurnaceBankList
        {
            get { return _furnaceBankList; }
        }

        /// <summary>
        /// Gets the SPYRO input parameters.
        /// </summary>
        public static List<SpyroIOParam> SpyroInputs
        {
            get { return _spyroInputs; }
        }

        /// <summary>
        /// Gets the SPYRO output parameters.
        /// </summary>
        public static List<SpyroIOParam> SpyroOutputs
        {
            get { return _spyroOutputs; }
        }

        /// <summary>
        /// Gets the SPYRO version that the regressions were made with.
        /// </summary>
        public static int SpyroVersion
        {
            get { return _spyroVersion; }
        }

        /// <summary>
        /// Finds a parameter by its name.
        /// </summary>
        /// <param name="list">The parameters to look in.</param>
        /// <param name="key">The name.</param>
        /// <returns>The parameter, or null.</returns>
        public static SpyroIOParam GetSpyroIOEntryByKey(List<SpyroIOParam> list, string key)
        {
            foreach (SpyroIOParam param in list)
            {
                if (string.Compare(param.Name, key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return param;
                }
            }
            return null;
        }

        internal static double Number(XmlElement e, string name)
        {
            return XmlConvert.ToDouble(e.GetAttribute(name));
        }

        private static double Number(XmlElement e, string name, double missing)
        {
            return e.HasAttribute(name) ? Number(e, name) : missing;
        }

        private static ComponentEntry Find(string name, double fraction)
        {
            foreach (ComponentEntry entry in Components)
            {
                if (entry.Component == name)
                {
                    return new ComponentEntry(entry.Component, entry.CompositionIndex, entry.MolecularWeight, entry.MinimumVersion, fraction);
                }
            }
            throw new XmlException("Unknown component " + name);
        }

        private static UnitSet UnitSetNamed(string name)
        {
            return (UnitSet)typeof(Units).GetField(name).GetValue(null);
        }

        private static void ReadParameters(XmlNodeList nodes, List<SpyroIOParam> list)
        {
            foreach (XmlElement e in nodes)
            {
                list.Add(new SpyroIOParam(e.GetAttribute("name"), UnitSetNamed(e.GetAttribute("unitSet"))));
            }
        }
    }

    /// <summary>
    /// A SPYRO input or output parameter and its units.
    /// </summary>
    public class SpyroIOParam
    {
        private readonly string _name;
        private readonly UnitSet _unitSet;

        internal SpyroIOParam(string name, UnitSet unitSet)
        {
            _name = name;
            _unitSet = unitSet;
        }

        /// <summary>Gets the parameter's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the parameter's units.</summary>
        public UnitSet UnitSet { get { return _unitSet; } }
    }

    /// <summary>
    /// A SPYRO component, or a lump of components.
    /// </summary>
    public class ComponentEntry
    {
        private readonly string _component;
        private readonly int _compositionIndex;
        private readonly double _molecularWeight;
        private readonly int _minimumVersion;
        private readonly double _componentFraction;
        private readonly List<ComponentEntry> _childComponents = new List<ComponentEntry>();

        internal ComponentEntry(string component, int compositionIndex, double molecularWeight, int minimumVersion, double componentFraction)
        {
            _component = component;
            _compositionIndex = compositionIndex;
            _molecularWeight = molecularWeight;
            _minimumVersion = minimumVersion;
            _componentFraction = componentFraction;
        }

        /// <summary>Gets the name.</summary>
        public string Component { get { return _component; } }

        /// <summary>Gets the SPYRO component number (1..128).</summary>
        public int CompositionIndex { get { return _compositionIndex; } }

        /// <summary>Gets the molecular weight.</summary>
        public double MolecularWeight { get { return _molecularWeight; } }

        /// <summary>Gets the share of the lump given to this child when delumping.</summary>
        public double ComponentFraction { get { return _componentFraction; } }

        /// <summary>Gets the components of a lump.</summary>
        public List<ComponentEntry> ChildComponents { get { return _childComponents; } }

        /// <summary>Gets a value indicating whether this is a lump.</summary>
        public bool IsALump { get { return _childComponents.Count > 0; } }

        internal int MinimumVersion { get { return _minimumVersion; } }

        /// <summary>
        /// Tells whether the component exists in a SPYRO version; a lump exists when any child does.
        /// </summary>
        /// <param name="version">The SPYRO version.</param>
        /// <returns>true if valid.</returns>
        public bool IsValid(int version)
        {
            if (IsALump)
            {
                foreach (ComponentEntry child in _childComponents)
                {
                    if (child.IsValid(version))
                    {
                        return true;
                    }
                }
                return false;
            }
            return version >= _minimumVersion;
        }

        /// <summary>
        /// Tells whether the component exists in the plant's SPYRO version.
        /// </summary>
        /// <returns>true if valid.</returns>
        public bool IsValid()
        {
            return IsValid(ECSupport.SpyroVersion);
        }
    }

    /// <summary>
    /// The SPYRO components and the lumping of them that the host sees.
    /// </summary>
    public class ComponentList
    {
        private readonly List<ComponentEntry> _components = new List<ComponentEntry>();

        /// <summary>Gets the entries.</summary>
        public List<ComponentEntry> Components { get { return _components; } }

        /// <summary>Gets the lumping list.</summary>
        public static ComponentList LumpingList { get { return ECSupport.Lumping; } }

        /// <summary>
        /// Gets a SPYRO component by its number.
        /// </summary>
        /// <param name="number">The component number, 1..128.</param>
        /// <returns>The component.</returns>
        public static ComponentEntry GetSpyroComponent(int number)
        {
            return ECSupport.Components[number - 1];
        }
    }

    /// <summary>
    /// A furnace bank: its furnaces, feed streams and lineups.
    /// </summary>
    public class FurnaceBank
    {
        private readonly string _name;
        private readonly List<SRFurnace> _furnaces = new List<SRFurnace>();
        private readonly List<FeedStream> _feedStreams = new List<FeedStream>();
        private readonly List<LineUp> _lineUps = new List<LineUp>();

        internal FurnaceBank(XmlElement bank, Dictionary<string, FurnaceType> types, Dictionary<string, RegressionDataSet> regressions)
        {
            _name = bank.GetAttribute("name");
            Dictionary<string, SRFurnace> furnaces = new Dictionary<string, SRFurnace>();
            Dictionary<string, FeedStream> streams = new Dictionary<string, FeedStream>();
            foreach (XmlElement e in bank.SelectNodes("Furnace"))
            {
                SRFurnace furnace = new SRFurnace(e, types[e.GetAttribute("type")]);
                _furnaces.Add(furnaces[furnace.Name] = furnace);
            }
            foreach (XmlElement e in bank.SelectNodes("FeedStream"))
            {
                FeedStream stream = new FeedStream(e.GetAttribute("name"), (FeedStreamType)Enum.Parse(typeof(FeedStreamType), e.GetAttribute("type")));
                _feedStreams.Add(streams[stream.Name] = stream);
            }
            foreach (XmlElement e in bank.SelectNodes("LineUp"))
            {
                _lineUps.Add(new LineUp(e, furnaces, streams, regressions));
            }
        }

        /// <summary>Gets the bank's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the furnaces.</summary>
        public List<SRFurnace> Furnaces { get { return _furnaces; } }

        /// <summary>Gets the feed streams.</summary>
        public List<FeedStream> FeedStreams { get { return _feedStreams; } }

        /// <summary>Gets the lineups.</summary>
        public List<LineUp> LineUps { get { return _lineUps; } }
    }

    /// <summary>
    /// The design limits shared by furnaces of one type.
    /// </summary>
    public class FurnaceType
    {
        private readonly double _minFlowrate, _maxFlowrate, _endOfLifeFlowrate, _defaultCITemp, _minSteamHC, _maxSteamHC;

        internal FurnaceType(double minFlowrate, double maxFlowrate, double endOfLifeFlowrate, double defaultCITemp, double minSteamHC, double maxSteamHC)
        {
            _minFlowrate = minFlowrate;
            _maxFlowrate = maxFlowrate;
            _endOfLifeFlowrate = endOfLifeFlowrate;
            _defaultCITemp = defaultCITemp;
            _minSteamHC = minSteamHC;
            _maxSteamHC = maxSteamHC;
        }

        /// <summary>Gets the minimum hydrocarbon flow.</summary>
        public double MinFlowrate { get { return _minFlowrate; } }

        /// <summary>Gets the maximum hydrocarbon flow.</summary>
        public double MaxFlowrate { get { return _maxFlowrate; } }

        /// <summary>Gets the maximum hydrocarbon flow at the end of a run.</summary>
        public double EndOfLifeFlowrate { get { return _endOfLifeFlowrate; } }

        /// <summary>Gets the default coil inlet temperature.</summary>
        public double DefaultCITemp { get { return _defaultCITemp; } }

        /// <summary>Gets the minimum steam to hydrocarbon ratio.</summary>
        public double MinSteamHC { get { return _minSteamHC; } }

        /// <summary>Gets the maximum steam to hydrocarbon ratio.</summary>
        public double MaxSteamHC { get { return _maxSteamHC; } }
    }

    /// <summary>
    /// A steam cracking furnace.
    /// </summary>
    public class SRFurnace
    {
        private readonly string _name;
        private readonly FurnaceType _type;
        private readonly int _numberOfCoils;
        private readonly double _firingEfficiency, _minFiredDuty, _maxFiredDuty, _maxTmt;
        private readonly bool _isRecycleFurnace;

        internal SRFurnace(XmlElement e, FurnaceType type)
        {
            _name = e.GetAttribute("name");
            _type = type;
            _numberOfCoils = XmlConvert.ToInt32(e.GetAttribute("coils"));
            _firingEfficiency = ECSupport.Number(e, "firingEfficiency");
            _minFiredDuty = ECSupport.Number(e, "minFiredDuty");
            _maxFiredDuty = ECSupport.Number(e, "maxFiredDuty");
            _maxTmt = ECSupport.Number(e, "maxTmt");
            _isRecycleFurnace = XmlConvert.ToBoolean(e.GetAttribute("recycle"));
        }

        /// <summary>Gets the furnace's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the furnace type.</summary>
        public FurnaceType Type { get { return _type; } }

        /// <summary>Gets the number of coils.</summary>
        public int NumberOfCoils { get { return _numberOfCoils; } }

        /// <summary>Gets the firing efficiency.</summary>
        public double FiringEfficiency { get { return _firingEfficiency; } }

        /// <summary>Gets the minimum fired duty.</summary>
        public double MinFiredDuty { get { return _minFiredDuty; } }

        /// <summary>Gets the maximum fired duty.</summary>
        public double MaxFiredDuty { get { return _maxFiredDuty; } }

        /// <summary>Gets the tube metal temperature limit.</summary>
        public double MaxTmt { get { return _maxTmt; } }

        /// <summary>Gets a value indicating whether the furnace cracks the recycles.</summary>
        public bool IsRecycleFurnace { get { return _isRecycleFurnace; } }
    }

    /// <summary>
    /// The kinds of feed stream.
    /// </summary>
    public enum FeedStreamType
    {
        /// <summary>A fresh feed whose flow the calculation decides.</summary>
        FlowFree,
        /// <summary>An ethane feed held at its flow.</summary>
        FlowFreeEthane,
        /// <summary>A propane feed held at its flow.</summary>
        FlowFreePropane,
        /// <summary>The ethane made by the bank.</summary>
        EthaneRecycle,
        /// <summary>The propane made by the bank.</summary>
        PropaneRecycle
    }

    /// <summary>
    /// A feed stream of a bank.
    /// </summary>
    public class FeedStream
    {
        private readonly string _name;
        private readonly FeedStreamType _streamType;

        internal FeedStream(string name, FeedStreamType streamType)
        {
            _name = name;
            _streamType = streamType;
        }

        /// <summary>Gets the stream's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the stream's type.</summary>
        public FeedStreamType StreamType { get { return _streamType; } }
    }

    /// <summary>
    /// How the allocations of a lineup split the feed.
    /// </summary>
    public enum LineUpType
    {
        /// <summary>Allocations are fractions of each furnace's feed.</summary>
        FurnaceSplit,
        /// <summary>Allocations are fractions of each stream.</summary>
        FeedSplit
    }

    /// <summary>
    /// What a feed split lineup honours first.
    /// </summary>
    public enum LineUpPriority
    {
        /// <summary>The furnaces' flows.</summary>
        Furnaces,
        /// <summary>The feed splits.</summary>
        Feeds
    }

    /// <summary>
    /// A lineup: which streams feed which furnaces.
    /// </summary>
    public class LineUp
    {
        private readonly string _name;
        private readonly LineUpType _lineUpType;
        private readonly LineUpPriority _lineUpPriority;
        private readonly List<FurnaceLineUp> _furnaceLineUps = new List<FurnaceLineUp>();

        internal LineUp(XmlElement e, Dictionary<string, SRFurnace> furnaces, Dictionary<string, FeedStream> streams, Dictionary<string, RegressionDataSet> regressions)
        {
            _name = e.GetAttribute("name");
            _lineUpType = (LineUpType)Enum.Parse(typeof(LineUpType), e.GetAttribute("type"));
            _lineUpPriority = (LineUpPriority)Enum.Parse(typeof(LineUpPriority), e.GetAttribute("priority"));
            foreach (XmlElement f in e.SelectNodes("FurnaceLineUp"))
            {
                _furnaceLineUps.Add(new FurnaceLineUp(f, furnaces, streams, regressions));
            }
        }

        /// <summary>Gets the lineup's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets how the allocations split the feed.</summary>
        public LineUpType LineUpType { get { return _lineUpType; } }

        /// <summary>Gets what a feed split honours first.</summary>
        public LineUpPriority LineUpPriority { get { return _lineUpPriority; } }

        /// <summary>Gets the furnaces of the lineup.</summary>
        public List<FurnaceLineUp> FurnaceLineUps { get { return _furnaceLineUps; } }
    }

    /// <summary>
    /// One furnace in a lineup: its feeds and its regression set.
    /// </summary>
    public class FurnaceLineUp
    {
        private readonly SRFurnace _furnace;
        private readonly string _regressionSetName;
        private readonly RegressionDataSet _regressionSet;
        private readonly List<FeedStreamAllocation> _feedStreamAllocations = new List<FeedStreamAllocation>();

        internal FurnaceLineUp(XmlElement e, Dictionary<string, SRFurnace> furnaces, Dictionary<string, FeedStream> streams, Dictionary<string, RegressionDataSet> regressions)
        {
            _furnace = furnaces[e.GetAttribute("furnace")];
            _regressionSetName = e.GetAttribute("regressionSet");
            _regressionSet = regressions[_regressionSetName];
            foreach (XmlElement a in e.SelectNodes("Allocation"))
            {
                _feedStreamAllocations.Add(new FeedStreamAllocation(streams[a.GetAttribute("stream")], ECSupport.Number(a, "fraction"), a.GetAttribute("locked") == "true"));
            }
        }

        /// <summary>Gets the furnace.</summary>
        public SRFurnace Furnace { get { return _furnace; } }

        /// <summary>Gets the feeds of the furnace.</summary>
        public List<FeedStreamAllocation> FeedStreamAllocations { get { return _feedStreamAllocations; } }

        /// <summary>Gets the name of the regression set.</summary>
        public string RegressionSetName { get { return _regressionSetName; } }

        /// <summary>
        /// Gets the regression set.
        /// </summary>
        /// <returns>The regression set.</returns>
        public RegressionDataSet GetRegressionSet()
        {
            return _regressionSet;
        }
    }

    /// <summary>
    /// The share of a stream in a furnace lineup.
    /// </summary>
    public class FeedStreamAllocation
    {
        private readonly FeedStream _feedStream;
        private readonly double _allocation;
        private readonly bool _isLocked;

        internal FeedStreamAllocation(FeedStream feedStream, double allocation, bool isLocked)
        {
            _feedStream = feedStream;
            _allocation = allocation;
            _isLocked = isLocked;
        }

        /// <summary>Gets the stream.</summary>
        public FeedStream FeedStream { get { return _feedStream; } }

        /// <summary>Gets the split fraction.</summary>
        public double Allocation { get { return _allocation; } }

        /// <summary>Gets a value indicating whether the split may not change.</summary>
        public bool IsLocked { get { return _isLocked; } }
    }

    /// <summary>
    /// The variable that controls a furnace's severity.
    /// </summary>
    public class ControlFunction
    {
        private readonly string _name;
        private readonly UnitSet _unitSet;

        internal ControlFunction(string name, UnitSet unitSet)
        {
            _name = name;
            _unitSet = unitSet;
        }

        /// <summary>Gets the control's name.</summary>
        public string Name { get { return _name; } }

        /// <summary>Gets the control's units.</summary>
        public UnitSet UnitSet { get { return _unitSet; } }
    }

    /// <summary>
    /// A regression of SPYRO results for a furnace and feed, with its control and defaults.
    /// </summary>
    public class RegressionDataSet
    {
        private readonly string _correlationsXml;
        private readonly ControlFunction _controlFunction;
        private readonly double _controlMin, _controlMax, _defaultControlValue, _defaultSteamHCRatio;

        internal RegressionDataSet(string correlationsXml, ControlFunction controlFunction, double controlMin, double controlMax, double defaultControlValue, double defaultSteamHCRatio)
        {
            _correlationsXml = correlationsXml;
            _controlFunction = controlFunction;
            _controlMin = controlMin;
            _controlMax = controlMax;
            _defaultControlValue = defaultControlValue;
            _defaultSteamHCRatio = defaultSteamHCRatio;
        }

        /// <summary>Gets the correlations as XML.</summary>
        public string CorrelationsXml { get { return _correlationsXml; } }

        /// <summary>Gets the control.</summary>
        public ControlFunction ControlFunction { get { return _controlFunction; } }

        /// <summary>Gets the control's lower limit.</summary>
        public double ControlMin { get { return _controlMin; } }

        /// <summary>Gets the control's upper limit.</summary>
        public double ControlMax { get { return _controlMax; } }

        /// <summary>Gets the default control value.</summary>
        public double DefaultControlValue { get { return _defaultControlValue; } }

        /// <summary>Gets the default steam to hydrocarbon ratio.</summary>
        public double DefaultSteamHCRatio { get { return _defaultSteamHCRatio; } }
    }
}
