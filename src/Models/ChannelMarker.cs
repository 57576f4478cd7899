using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using OxyPlot;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Globalization;
using System.ComponentModel;

namespace SoldaNex.Models
{
    /// <summary>
    /// The channel marker file is a .CSV file that has 2 columns. These
    /// columns represent the frequency and the height of the marker.
    /// All data in this table should contain one or more pairs in all of its
    /// columns.
    /// 
    /// This program should only accept 50 pairs in a file maximum. Any data
    /// outside of the 50 first pair should be ignored.
    /// 
    /// Two consecutive markers cannot have exactly the same frequency.
    /// </summary>
    public class ChannelMarker : FileBase, ILimitPattern
    {
        // Local members
        private ObservableCollection<MarkerPoint> dataPoints;

        // Limits are local to each object

        /// <summary>
        /// Constructor for ChannelMarker. Mainly for XML Serialization to work with Oxyplot. Do not call.
        /// </summary>
        public ChannelMarker()
        {
            // The DataPoints setter subscribes to collection changes, so it has to run before any
            // point is added.
            DataPoints = new ObservableCollection<MarkerPoint>();
            Limits = new ChannelMarkerLimits();
            New = true;
            HasChanged = false;
        }

        /// <summary>
        /// Builds an evenly spaced marker set from a start frequency, a stop frequency and a point
        /// count. A new marker starts out flagged as changed.
        /// </summary>
        public ChannelMarker(string name, double startFrequency, double stopFrequency, Hertz units, int points, bool isNew)
        {
            Limits = new ChannelMarkerLimits();
            New = isNew;
            HasChanged = isNew;

            Name = name;
            // Both frequencies are bounded by the channel marker limits, which run from 1 to 6000.
            StartFrequency = new Frequency(startFrequency, units, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            StopFrequency = new Frequency(stopFrequency, units, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            this.Points = points;
            // Points must be set before this call because BuildDataPoints uses it to work out the
            // spacing.
            BuildDataPoints(isNew);
        }

        ~ChannelMarker()
        {
            dataPoints = null;
        }

        #region Events

        /// <summary>
        /// For the marker points subscribe to the property changed event so that we know when the YValue points change.
        /// </summary>
        private void MarkerPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Hooks each added point so an edit to one point marks the whole marker set as
            // changed, and unhooks each removed point.
            if (e.NewItems != null)
                foreach (MarkerPoint point in e.NewItems)
                    point.PropertyChanged += MarkerPoint_PropertyChanged;

            if (e.OldItems != null)
            {
                foreach (MarkerPoint point in e.OldItems)
                    point.PropertyChanged -= MarkerPoint_PropertyChanged;
                // A removed point leaves nothing to flag it, so the removal itself marks the change.
                HasChanged = true;
            }
        }

        internal void MarkerPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a HasChanged notification from a point is passed up to this object.
            if (e.PropertyName == "HasChanged")
            {
                this.HasChanged = true;
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<MarkerPoint> DataPoints
        {
            get => dataPoints;
            set
            {
                // The old collection is unhooked first so that replacing it does not leave a stale
                // handler on it.
                if (DataPoints != null)
                {
                    DataPoints.CollectionChanged -= MarkerPoints_CollectionChanged;
                }

                dataPoints = value;

                // A null value would throw here, so DataPoints must never be set to null.
                DataPoints.CollectionChanged += MarkerPoints_CollectionChanged;

                OnPropertyChanged("DataPoints");
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public ObservableCollection<OxyPlot.DataPoint> MarkerPoints
        {
            // Builds the plot series fresh on every read. Each marker becomes a vertical line from
            // -80 to 20, followed by a NaN point that breaks the line before the next marker.
            get
            {
                ObservableCollection<OxyPlot.DataPoint> markerPoints = new ObservableCollection<OxyPlot.DataPoint>();

                foreach (MarkerPoint point in DataPoints)
                {
                    markerPoints.Add(new OxyPlot.DataPoint(point.Frequency.Value, -80));
                    markerPoints.Add(new OxyPlot.DataPoint(point.Frequency.Value, 20));
                    markerPoints.Add(new OxyPlot.DataPoint(point.Frequency.Value, double.NaN));
                }

                return markerPoints;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports whether anything needs saving: a pending change, a marker never saved, or any
        /// edited frequency or point.
        /// </summary>
        public override bool Changed()
        {
            bool changed = HasChanged;

            changed = changed || New;
            changed = changed || StartFrequency.Changed();
            changed = changed || StopFrequency.Changed();

            foreach (MarkerPoint markerPoint in DataPoints)
            {
                changed = changed || markerPoint.Changed();
            }

            return changed;
        }

        /// <summary>
        /// Loads Markers from a string representing the data. Typically loading from a file.
        /// </summary>
        /// <param name="fileString">The marker file as a string</param>
        /// <param name="filename">The filename, this can be ignored if not a file.</param>
        /// <param name="import">True to import from a file, false to reload from disk.</param>
        /// <returns>Pattern Object</returns>
        public static ChannelMarker LoadFromString(string fileString, string filename, bool import)
        {
            // Loads a marker set from file text. With import false the text must follow the device
            // layout this class writes. With import true it must be one ascending frequency per
            // line, each from 1 to 6000.
            bool firstHalf = true;
            ChannelMarker channelMarker = new ChannelMarker();
            channelMarker.Filename = filename;
            channelMarker.New = false;
            channelMarker.Limits = new ChannelMarkerLimits();

            List<double> frequencyList = new List<double>();

            double previousFrequency = 0;
            Hertz unitsSelected = Hertz.MHz;

            string[] dataLines = fileString.Trim().Split('\n');
            channelMarker.Name = filename;

            if (dataLines.Length > 0)
            {
                for (int i = 0; i < dataLines.Length; ++i)
                {
                    if (dataLines[i] != "")
                    {
                        string[] fields = dataLines[i].Split(',');

                        if (fields.Length >= 1)
                        {
                            // Only the first column is parsed, with the invariant culture it is
                            // written in, and the level column is ignored. An unparsable value
                            // throws a FormatException.
                            double pointFrequency = Convert.ToDouble(fields[0], CultureInfo.InvariantCulture);

                            if (!import)
                            {
                                // The first item should always be a 1 for channel markers.
                                if (i == 0 && pointFrequency != 1)
                                {
                                    throw new Exception(Properties.Resources.ErrorInvalidChannelMarkerFile);
                                }

                                // The second half is the first number, so keep in frequencyList.
                                if (!firstHalf)
                                {
                                    frequencyList.Add(pointFrequency);
                                }
                                // Make sure the first half always equals the second half in consecutive lines. 
                                else if (pointFrequency != previousFrequency && i > 0)
                                {
                                    throw new Exception(Properties.Resources.ErrorInvalidChannelMarkerFile);
                                }
                            }
                            else
                            {
                                // For an import, every frequency must lie within the limits and
                                // rise strictly above the previous line's frequency.
                                if (pointFrequency < channelMarker.Limits.MinFrequency || pointFrequency > channelMarker.Limits.MaxFrequency)
                                {
                                    throw new Exception($"{Properties.Resources.ErrorFrequencyOutOfRange}\r\n{pointFrequency} not between {channelMarker.Limits.MinFrequency} and {channelMarker.Limits.MaxFrequency}");
                                }
                                // The previous frequency starts at 0, so the first line of an
                                // import cannot be 0. Since the minimum is 1, range checking
                                // already rejects 0.
                                if (pointFrequency == previousFrequency)
                                {
                                    throw new Exception(Properties.Resources.ErrorConsecutiveFrequencies);
                                }
                                if (pointFrequency < previousFrequency)
                                {
                                    throw new Exception(Properties.Resources.ErrorFrequencyCannotBeLessThanPrevious);
                                }
                                frequencyList.Add(pointFrequency);
                            }

                            // Store the previous pair as each pair must match in consecutive order pairs.
                            previousFrequency = pointFrequency;
                        }
                    }

                    // Flip flop from each iteration to toggle which half we are appending the frequencyList.
                    firstHalf = firstHalf ? false : true;
                }

                // Subtract 1 for the number of points. Since we need to have 2 entries per
                // frequency we have to halve the total size and subtract 1 for the total number of
                // points available in a channel marker.
                // For compensation tables we don't do this since there is only 1 x ordinal, the frequency.

                if (!import)
                {
                    // The last frequency collected comes from the closing 6000 line, so it is
                    // dropped. For example, 3 markers collect 4 frequencies and give 3 points.
                    channelMarker.Points = frequencyList.Count - 1;
                }
                else
                {
                    channelMarker.Points = frequencyList.Count;
                }

                // Set all frequencyList, to our class.
                for (int i = 0; i < channelMarker.Points; ++i)
                {
                    if (i == 0)
                    {
                        channelMarker.StartFrequency = new Frequency(frequencyList[i], unitsSelected, false, false, channelMarker.Limits.MinFrequency, channelMarker.Limits.MaxFrequency);
                    }

                    // Every point loaded is taken as the stop frequency, so it ends as the last one.
                    channelMarker.StopFrequency = new Frequency(frequencyList[i], unitsSelected, false, false, channelMarker.Limits.MinFrequency, channelMarker.Limits.MaxFrequency);

                    channelMarker.DataPoints.Add(new MarkerPoint(new Frequency(frequencyList[i], unitsSelected, false, false, channelMarker.Limits.MinFrequency, channelMarker.Limits.MaxFrequency), channelMarker.Limits, false));

                    // Loading stops at MaxPoints, which is 49, and any later frequencies are
                    // ignored.
                    if (channelMarker.DataPoints.Count >= channelMarker.Limits.MaxPoints)
                    {
                        break;
                    }

                }
                // Points counts the markers loaded, not those ignored past MaxPoints.
                channelMarker.Points = channelMarker.DataPoints.Count;
            }

            // Cleared at the end, after the additions above have raised change notifications.
            channelMarker.HasChanged = false;

            return channelMarker;
        }

        /// <summary>
        /// Builds the Oxyplot datapoints when creating a channel marker, typically when the user sets a StartFrequency, StopFrequency and
        /// Points > 2. Or upon instantiation of this object, we use this common routine to build the DataPoints for each Frequency of the plot.
        /// </summary>
        /// <param name="isNew">True to mark as new, otherwise false.</param>
        private void BuildDataPoints(bool isNew)
        {
            // Replaces the whole collection, so existing points and their handlers are dropped.
            DataPoints = new ObservableCollection<MarkerPoint>();
            DataPoints.Add(new MarkerPoint(StartFrequency, Limits, isNew));

            // The points are spaced evenly between the two ends. For example, start 100, stop 400
            // and Points 4 give a step of 100 and points at 100, 200, 300 and 400.
            if (Points > 2)
            {
                double stepFrequency = (StopFrequency.Value - StartFrequency.Value) / (Points - 1);

                for (int i = 1; i < Points - 1; ++i)
                {
                    DataPoints.Add(new MarkerPoint(new Frequency(StartFrequency.Value + (stepFrequency * i), StartFrequency.Units, false, isNew, Limits.MinFrequency, Limits.MaxFrequency), Limits, isNew));
                }
            }

            // With Points below 3 only the start and stop points are produced, whatever Points
            // says.
            DataPoints.Add(new MarkerPoint(StopFrequency, Limits, isNew));
        }

        /// <summary>
        /// Builds the CSV file for channel markers. Points are displayed twice
        /// to alternate between High and low markers.
        /// </summary>
        /// <returns>The CSV of the patter file as a string</returns>
        public string BuildfileCSV()
        {
            // Builds the device CSV. Each marker is two rows at the same frequency, and markers
            // alternate between the high level pair and the low level pair. The loader relies on
            // this two-row layout.
            double highDataPointLevel = -146;
            double highLimitDataPointLevel = 192;
            double lowDataPointLevel = 60;
            double lowLimitDataPointLevel = -278;
            bool highMarker = true;

            // For some reason this breaks without the first line setting a fake 1 - 146.
            // Might have to do with the controller, I believe it's numbering the points.
            string markerCSVFile = "0001.0000,-146.0\r\n";

            foreach (MarkerPoint markerPoint in DataPoints)
            {
                if (highMarker)
                {
                    // Numbers use the invariant culture and fixed-width formats, so 12.5 is
                    // written as 0012.5000 and -146 as -146.0.
                    markerCSVFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", markerPoint.Frequency.Value, highDataPointLevel);
                    markerCSVFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", markerPoint.Frequency.Value, highLimitDataPointLevel);
                }
                else
                {
                    markerCSVFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", markerPoint.Frequency.Value, lowDataPointLevel);
                    markerCSVFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", markerPoint.Frequency.Value, lowLimitDataPointLevel);
                }
                highMarker = !highMarker;
            }

            // Gets tricky with off by 1 errors, but it just needs to close the chart at the end which is x = 6000; 
            if (highMarker)
            {
                markerCSVFile += string.Format(CultureInfo.InvariantCulture, "6000.0000,{0:+000.0;-000.0}\r\n", highDataPointLevel);
            }
            else
            {
                markerCSVFile += string.Format(CultureInfo.InvariantCulture, "6000.0000,{0:+000.0;-000.0}\r\n", lowDataPointLevel);
            }

            return markerCSVFile;
        }

        /// <summary>
        /// Saves the pattern file to disk.
        /// </summary>
        public void Save()
        {
            // Filename must be set already; a new marker that has never been saved needs SaveAs
            // instead.
            File.WriteAllText(Filename, BuildfileCSV());
            foreach (MarkerPoint point in DataPoints) point.New = point.HasChanged = point.Frequency.HasChanged = false;
            HasChanged = false;
        }

        /// <summary>
        /// Saves the pattern file to disk with a new file name.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to save.</param>
        public void SaveAs(string filename)
        {
            File.WriteAllText(filename, BuildfileCSV());
            Filename = filename;
            foreach (MarkerPoint point in DataPoints) point.New = point.HasChanged = point.Frequency.HasChanged = false;
            HasChanged = false;
            New = false;
        }

        /// <summary>
        /// Exports the pattern by serializing its contents to XML or JSON.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to export.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Export(string filename)
        {
            // Grab the file extension.
            string filenameExtension = Path.GetExtension(filename);

            // The extension match is case-sensitive, so ".XML" writes nothing and returns false.
            if (filenameExtension == ".xml")
            {
                File.WriteAllText(filename, SerializeToXml(this));
                return true;
            }
            else if (filenameExtension == ".json")
            {
                File.WriteAllText(filename, SerializeToJson(this));
                return true;
            }

            return false;
        }

        #endregion
    }
}
