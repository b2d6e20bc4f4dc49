namespace BelneLia.Ethylene.Furnace
{
    using BelneLia.Ethylene.Common;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Internal input for a stream.  Stream input is mostly composition based as
    /// that is the most changeable data from day to day.  Then we may also have
    /// Mass rate and some cases minimum and maximum rates.
    /// </summary>
    public class InputStream
    {
        private double _scheduledMassFlowRate = double.NaN;
        private double _scheduledMinimumMassFlowRate = double.NaN;
        private double _scheduledMaximumMassFlowRate = double.NaN;
        private double _feedCost = double.NaN;

        private string _streamName;
        private FeedStreamType _actualStreamType;
        private double _actualMassFlowRate;
        private double _actualMinimumMassFlowRate;
        private double _actualMaximumMassFlowRate;
        private bool _compositionIsLumped;
        private List<double> _compositions;
        private FeedStream _dbStream;
        private double _keyComponentFraction;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputStream" /> class.
        /// </summary>
        public InputStream(ref RFurnaceInputStream input)
        {
            this._compositions = new List<double>();
            this._compositionIsLumped = input.NumberCompositionLumps > 0;
            Delump(this._compositionIsLumped, input.Compositions, this._compositions);
            this._scheduledMassFlowRate = Units.MassFlowrate.Orion.Internal(input.MassFlowRate);
            this._scheduledMinimumMassFlowRate = Units.MassFlowrate.Orion.Internal(input.MassFlowRateMinimum);
            this._scheduledMaximumMassFlowRate = Units.MassFlowrate.Orion.Internal(input.MassFlowRateMaximum);
            this._feedCost = UnitConverter.FromExistingInverse(Units.Unity.Orion, Units.Mass.Orion).Internal(input.FeedCostFactor);
            this._streamName = input.StreamName;
        }

        /// <summary>
        /// Gets the compositions.  The compositions are an ordered list of 128 items,
        /// representing the full SPYRO component list based on the index value.
        /// </summary>
        public List<double> Compositions
        {
            get { return this._compositions; }
        }

        /// <summary>
        /// Gets or sets the mass flow rate.
        /// </summary>
        public double MassFlowRate
        {
            get { return this._actualMassFlowRate; }
            set { this._actualMassFlowRate = value; }
        }

        /// <summary>
        /// Gets the name of feed stream.
        /// </summary>
        public string StreamName
        {
            get { return this._streamName; }
        }

        /// <summary>
        /// Gets the minimum mass flow rate.
        /// </summary>
        public double MinimumMassFlowRate
        {
            get { return this._actualMinimumMassFlowRate; }
        }

        /// <summary>
        /// Gets the maximum mass flow rate.
        /// </summary>
        public double MaximumMassFlowRate
        {
            get { return this._actualMaximumMassFlowRate; }
        }

        /// <summary>
        /// Gets the scheduled mass flow rate.
        /// </summary>
        public double ScheduledMassFlowRate
        {
            get { return this._scheduledMassFlowRate; }
        }

        /// <summary>
        /// Gets the feed cost.
        /// </summary>
        public double FeedCost
        {
            get { return this._feedCost; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is flow free.
        /// </summary>
        public bool IsFlowFree
        {
            get { return this._actualStreamType == FeedStreamType.FlowFree; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has any composition.
        /// </summary>
        public bool IsAnyComposition
        {
            get
            {
                foreach (double composition in this._compositions)
                {
                    if (composition > 0.0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the key component fraction.
        /// </summary>
        public double KeyComponentFraction
        {
            get { return this._keyComponentFraction; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fixed.
        /// </summary>
        public bool IsFixed
        {
            get
            {
                switch (this._actualStreamType)
                {
                    case FeedStreamType.FlowFreeEthane:
                    case FeedStreamType.FlowFreePropane:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is ethane recycle.
        /// </summary>
        public bool IsEthaneRecycle
        {
            get { return this._actualStreamType == FeedStreamType.EthaneRecycle; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is propane recycle.
        /// </summary>
        public bool IsPropaneRecycle
        {
            get { return this._actualStreamType == FeedStreamType.PropaneRecycle; }
        }

        /// <summary>
        /// Gets the db stream.
        /// </summary>
        public FeedStream DBStream
        {
            get { return this._dbStream; }
        }

        /// <summary>
        /// Associates the db stream.
        /// </summary>
        /// <param name="dbStream">The db stream.</param>
        public void AssociateDBStream(FeedStream dbStream)
        {
            this._dbStream = dbStream;
            this._keyComponentFraction = 0;
            switch (this._dbStream.StreamType)
            {
                case FeedStreamType.EthaneRecycle:
                    if (!this.IsAnyComposition)
                    {
                        this._compositionIsLumped = false;
                        for (int n = 0; n < this._compositions.Count; n++)
                        {
                            this._compositions[n] = 0;
                        }

                        this._compositions[FurnaceSupport.CompositionNames.IndexOf("C2H6")] = 100.0;
                        this._keyComponentFraction = 1.0;
                    }
                    else 
                    {
                        double sum = 0;
                        for (int n = 0; n < this._compositions.Count; n++)
                        {
                            sum += this._compositions[n];
                        }

                        this._keyComponentFraction = this._compositions[FurnaceSupport.CompositionNames.IndexOf("C2H6")] / sum;
                    }

                    break;

                case FeedStreamType.PropaneRecycle:
                    if (!this.IsAnyComposition)
                    {
                        this._compositionIsLumped = false;
                        for (int n = 0; n < this._compositions.Count; n++)
                        {
                            this._compositions[n] = 0;
                        }

                        this._compositions[FurnaceSupport.CompositionNames.IndexOf("C3H8")] = 100.0;
                        this._keyComponentFraction = 1.0;
                    }
                    else
                    {
                        double sum = 0;
                        for (int n = 0; n < this._compositions.Count; n++)
                        {
                            sum += this._compositions[n];
                        }

                        this._keyComponentFraction = this._compositions[FurnaceSupport.CompositionNames.IndexOf("C3H8")] / sum;
                    }

                    break;
            }
        }

        /// <summary>
        /// Calculates the input data from the stream.
        /// </summary>
        /// <param name="onlyCompositionChanged">if this is a composition only change, then flow info is not required</param>
        public void CalculateInputData(bool onlyCompositionChanged)
        {
            if (!onlyCompositionChanged)
            {
                this._actualStreamType = this._dbStream.StreamType;
                this._actualMassFlowRate = this._scheduledMassFlowRate;
                this._actualMaximumMassFlowRate = this._scheduledMaximumMassFlowRate;
                this._actualMinimumMassFlowRate = this._scheduledMinimumMassFlowRate;
            }
        }

        /// <summary>
        /// Delumps a set of compositions if necessary.
        /// </summary>
        /// <param name="compositionIsLumped">If set to <c>true</c> [composition is lumped].</param>
        /// <param name="lumpCompositions">The composition.</param>
        /// <param name="fullCompositions">A set of compositions with 128 entries.</param>
        public static void Delump(bool compositionIsLumped, double[] lumpCompositions, List<double> fullCompositions)
        {
            if (compositionIsLumped)
            {
                var compositionFormList = ComponentList.LumpingList.Components;
                for (int index = 0; index < lumpCompositions.Length; index++)
                {
                    fullCompositions.Add(0.0);
                }

                for (int index = 0; index < compositionFormList.Count; index++)
                {
                    ComponentEntry component = compositionFormList[index];
                    if (component.IsALump)
                    {
                        double valid = 0;

                        for (int n = 0; n < component.ChildComponents.Count; n += 1)
                        {
                            ComponentEntry subComponent = component.ChildComponents[n];
                            if (subComponent.IsValid(ECSupport.SpyroVersion))
                            {
                                valid += subComponent.ComponentFraction;
                            }
                        }

                        if (valid > 0)
                        {
                            for (int n = 0; n < component.ChildComponents.Count; n += 1)
                            {
                                ComponentEntry subComponent = component.ChildComponents[n];
                                if (subComponent.IsValid(ECSupport.SpyroVersion))
                                {
                                    fullCompositions[subComponent.CompositionIndex - 1] = lumpCompositions[index] * subComponent.ComponentFraction / valid;
                                }
                            }
                        }
                    }
                    else if (component.IsValid(ECSupport.SpyroVersion))
                    {
                        fullCompositions[component.CompositionIndex - 1] = lumpCompositions[index];
                    }
                }
            }
            else
            {
                for (int n = 0; n < lumpCompositions.Length; n += 1)
                {
                    if (ComponentList.GetSpyroComponent(n + 1).IsValid(ECSupport.SpyroVersion))
                    {
                        fullCompositions.Add(lumpCompositions[n]);
                    }
                    else
                    {
                        fullCompositions.Add(0.0);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the specified furnace input against this one looking for difference.
        /// </summary>
        /// <param name="difference">The difference indicator.</param>
        /// <param name="compare">Furnace input to compare.</param>
        public void Delta(Delta difference, InputStream compare)
        {
            if (difference == null)
            {
                throw new ArgumentNullException("difference");
            }

            difference.Push(this._streamName);
            difference.Check(compare._scheduledMassFlowRate, this._scheduledMassFlowRate, "scheduledMassFlowRate");
            difference.Check(compare._scheduledMinimumMassFlowRate, this._scheduledMinimumMassFlowRate, "scheduledMinimumMassFlowRate");
            difference.Check(compare._scheduledMaximumMassFlowRate, this._scheduledMaximumMassFlowRate, "scheduledMaximumMassFlowRate");
            difference.Check(compare._streamName, this._streamName, "streamName");

            if (compare._compositions.Count != this._compositions.Count)
            {
                difference.Check(1, "compositions.Count");
            }
            else
            {
                for (int n = 0; n < this._compositions.Count; n++) 
                {
                    difference.CheckComposition(compare._compositions[n], this._compositions[n], FurnaceSupport.CompositionNames[n]);
                }
            }

            difference.Pop();
        }
    }
}
