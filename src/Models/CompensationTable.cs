using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Globalization;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SoldaNex.Models
{
    public class CompensationTable : FileBase
    {
        // Local members
        private LevelUnits levelUnits;
        private Level level;
        private ObservableCollection<DataPoint> dataPoints;
    
        /// <summary>
        /// Constructor for CompensationTable. Mainly for XML Serialization to function. Do not call.
        /// </summary>
        public CompensationTable()
        {
            DataPoints = new ObservableCollection<DataPoint>();
            Limits = new CompensationTableLimits();
            Filename = "";
            New = true;
            HasChanged = false;
        }

        /// <summary>
        /// Builds an evenly spaced table in which every point starts at the same level. Level must
        /// be set before BuildDataPoints, which copies its value into each point.
        /// </summary>
        public CompensationTable(string name, double startFrequency, double stopFrequency, Hertz frequencyUnits, double level, int points, bool isNew)
        {
            Limits = new CompensationTableLimits();

            Name = name;
            StartFrequency = new Frequency(startFrequency, frequencyUnits, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            StopFrequency = new Frequency(stopFrequency, frequencyUnits, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            Level = new Level(level, LevelUnits.dB, isNew, 0, Limits.MinLevel, Limits.MaxLevel);
            this.Points = points;
            BuildDataPoints(isNew);
            // New is set after the points are built because the New setter also passes the flag
            // down to Level and to every point.
            New = isNew;
            HasChanged = isNew;
        }

        ~CompensationTable()
        {
            dataPoints = null;
            level = null;
        }

        #region Events

        /// <summary>
        /// For the marker points subscribe to the property changed event so that we know when the YValue points change.
        /// </summary>
        private void DataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Hooks each added point so an edit to one point marks the table as changed, and
            // unhooks each removed point.
            if (e.NewItems != null)
                foreach (DataPoint point in e.NewItems)
                    point.PropertyChanged += DataPoint_PropertyChanged;

            if (e.OldItems != null)
            {
                foreach (DataPoint point in e.OldItems)
                    point.PropertyChanged -= DataPoint_PropertyChanged;
                // A removed point leaves nothing to flag it, so the removal itself marks the change.
                HasChanged = true;
            }
        }

        internal void DataPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasChanged")
            {
                this.HasChanged = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the unit level of the compensation table
        /// </summary>
        public LevelUnits LevelUnits
        {
            get => levelUnits;
            set
            {
                levelUnits = value;
                this.OnPropertyChanged("LevelUnits");
            }
        }

        public Level Level
        {
            get => level;
            set
            {
                level = value;
                this.OnPropertyChanged("Level");
            }

        }

        /// <summary>
        /// List of frequencies and levels within the compensation table
        /// </summary>
        public ObservableCollection<DataPoint> DataPoints
        {
            get => dataPoints;
            set
            {
                // The old collection is unhooked first; the incoming collection must never be
                // null.
                if (DataPoints != null)
                {
                    DataPoints.CollectionChanged -= DataPoints_CollectionChanged;
                }

                dataPoints = value;

                DataPoints.CollectionChanged += DataPoints_CollectionChanged;

                this.OnPropertyChanged("DataPoints");
            }

        }

        /// <summary>
        /// Hidden from serialization, so a table read back from XML or JSON keeps the New value set
        /// by its constructor.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public override bool New
        {
            get => base.New;
            set
            {
                base.New = value;

                // Passes the flag down to the level and to every point so that their own Changed
                // checks agree with the table.
                if (this.Level != null)
                {
                    Level.New = value;
                }

                if (DataPoints != null)
                {
                    foreach (DataPoint datapoint in DataPoints)
                    {
                        datapoint.New = value;
                    }
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sorts the data points by ascending frequency.
        /// </summary>
        public void SortPoints()
        {
            // A bubble sort that swaps the values inside each point rather than moving the points.
            // Level objects and handlers stay in place, and the loop ends early once a pass makes
            // no swap.
            if (DataPoints.Count <= 1)
            {
                return;
            }

            for (int i = 0; i < DataPoints.Count; ++i)
            {
                bool swapped = false;

                for (int b = 0; b < DataPoints.Count - 1; ++b)
                {
                    if (DataPoints[b].Frequency.Value > DataPoints[b + 1].Frequency.Value)
                    {
                        // Store the next DataPoint, we are going to swap.
                        double tmp_frequency = DataPoints[b + 1].Frequency.Value;
                        // IsFixed travels with the frequency so the flag stays with its own value
                        // after the swap.
                        bool tmp_fixed = DataPoints[b + 1].Frequency.IsFixed;
                        double tmp_value = DataPoints[b + 1].Level.Value;

                        // Swap the current with the previous.
                        DataPoints[b + 1].Frequency.Value = DataPoints[b].Frequency.Value;
                        DataPoints[b + 1].Frequency.IsFixed = DataPoints[b].Frequency.IsFixed;
                        DataPoints[b + 1].Level.Value = DataPoints[b].Level.Value;

                        // Move the next data point up that we stored.
                        DataPoints[b].Frequency.Value = tmp_frequency;
                        DataPoints[b].Frequency.IsFixed = tmp_fixed;
                        DataPoints[b].Level.Value = tmp_value;

                        swapped = true;
                    }
                }

                if (swapped == false)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reports whether anything needs saving, including an edited level or any edited point.
        /// </summary>
        public override bool Changed()
        {
            bool changed = HasChanged;

            changed = changed || New;
            changed = changed || StartFrequency.Changed();
            changed = changed || StopFrequency.Changed();
            changed = changed || this.Level.Changed();

            foreach (DataPoint point in DataPoints)
            {
                changed = changed || point.Changed();
            }

            return changed;
        }

        /// <summary>
        /// Loads a Compensation Table from a string into this class. Typically from a file.
        /// </summary>
        /// <param name="fileString">The file in string form.</param>
        /// <param name="filename">The filename, this can be ignored if not a file.</param>
        /// <param name="import">True to import from a file, false to reload from disk.</param>
        /// <returns>Returns an instance of this class.</returns>
        /// <exception cref="Exception">Thrown if invalid data occurs while loading.</exception>
        public static CompensationTable LoadFromString(string fileString, string filename, bool import)
        {

            // Loads a table from lines of the form frequency,level, parsed with the invariant
            // culture they are written in. A line with fewer than two columns throws, and this
            // includes a blank line inside the text.
            CompensationTable compensationTable = new CompensationTable();
            compensationTable.Filename = filename;
            compensationTable.New = false;

            Hertz unitsSelected = Hertz.MHz;
            double previousFrequency = 0;
            LevelUnits levelUnitsSelected = LevelUnits.dB;

            string[] dataLines = fileString.Trim().Split('\n');
            compensationTable.Name = filename;
            if (dataLines.Length > 0)
            {
                // Points counts every line read, even those beyond the 49 that are loaded.
                compensationTable.Points = dataLines.Length;
                for (int i = 0; i < dataLines.Length; ++i)
                {
                    string[] fields = dataLines[i].Split(',');

                    //  Should always be 2 points now that we removed the unecessary 1 from channel makers.
                    if (fields.Length > 1)
                    {
                        double lineFrequency = Convert.ToDouble(fields[0], CultureInfo.InvariantCulture);
                        double lineLevel = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);

                        if (import)
                        {
                            // Only an import checks the frequency range and strictly rising order.
                            // A reload from disk skips these checks but still checks every level.
                            if (lineFrequency < compensationTable.Limits.MinFrequency || lineFrequency > compensationTable.Limits.MaxFrequency)
                            {
                                throw new Exception($"{Properties.Resources.ErrorFrequencyOutOfRange}\r\n{lineFrequency} not between {compensationTable.Limits.MinFrequency} and {compensationTable.Limits.MaxFrequency}");
                            }
                            if (lineFrequency == previousFrequency)
                            {
                                throw new Exception(Properties.Resources.ErrorConsecutiveFrequencies);
                            }
                            if (lineFrequency < previousFrequency)
                            {
                                throw new Exception(Properties.Resources.ErrorFrequencyCannotBeLessThanPrevious);
                            }
                        }

                        if (lineLevel < compensationTable.Limits.MinLevel || lineLevel > compensationTable.Limits.MaxLevel)
                        {
                            throw new Exception($"{Properties.Resources.ErrorLevelOutOfRange}\r\n{lineLevel} not between {compensationTable.Limits.MinLevel} and {compensationTable.Limits.MaxLevel}");
                        }

                        // Every point loaded is taken as the stop frequency, so it ends as the
                        // last one, also for a single line or a file cut at MaxPoints.
                        compensationTable.StopFrequency = new Frequency(lineFrequency, unitsSelected, false, false, compensationTable.Limits.MinFrequency, compensationTable.Limits.MaxFrequency);

                        // The first line also sets the table-wide Level and StartFrequency.
                        if (i == 0)
                        {
                            // Build a start point.
                            compensationTable.StartFrequency = new Frequency(lineFrequency, unitsSelected, false, false, compensationTable.Limits.MinFrequency, compensationTable.Limits.MaxFrequency);
                            compensationTable.Level = new Level(lineLevel, levelUnitsSelected, false, 0, compensationTable.Limits.MinLevel, compensationTable.Limits.MaxLevel);
                            compensationTable.DataPoints.Add(new DataPoint(new Frequency(lineFrequency, unitsSelected, false, false, compensationTable.Limits.MinFrequency, compensationTable.Limits.MaxFrequency), new Level(lineLevel, levelUnitsSelected, false, 0, compensationTable.Limits.MinLevel, compensationTable.Limits.MaxLevel), compensationTable.Limits, false));
                        }
                        else
                        {
                            compensationTable.DataPoints.Add(new DataPoint(new Frequency(lineFrequency, unitsSelected, false, false, compensationTable.Limits.MinFrequency, compensationTable.Limits.MaxFrequency), new Level(lineLevel, levelUnitsSelected, false, 0, compensationTable.Limits.MinLevel, compensationTable.Limits.MaxLevel), compensationTable.Limits, false));
                        }

                        previousFrequency = lineFrequency;
                    }
                    else
                    {
                        throw new Exception(Properties.Resources.ErrorInvalidCompensationTable);
                    }

                    // Loading stops at MaxPoints, which is 49.
                    if (compensationTable.DataPoints.Count >= compensationTable.Limits.MaxPoints)
                    {
                        break;
                    }

                }

                // We don't need to subtract any points off like we do channel marker.
            }

            compensationTable.HasChanged = false;
            // Set again because DataPoints did not yet exist when New was first set, so it now
            // reaches the points added since.
            compensationTable.New = false;

            return compensationTable;
        }

        /// <summary>
        /// Builds the oxyplot datapoints when creating a compensation table, typically when the user sets a StartFrequency, StopFrequency and Points > 2.
        /// Or upon instantiation of this object, we use this common routine to build the DataPoints for each Frequency of the plot.
        /// </summary>
        /// <param name="isNew">True to mark as new, otherwise false.</param>
        private void BuildDataPoints(bool isNew)
        {
            DataPoints = new ObservableCollection<DataPoint>();
            DataPoints.Add(new DataPoint(StartFrequency, new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));

            if (Points > 2)
            {
                // Same even spacing as for markers. For example, start 1, stop 11 and Points 3
                // give a step of 5 and points at 1, 6 and 11.
                double stepFrequency = (StopFrequency.Value - StartFrequency.Value) / (Points - 1);

                for (int i = 1; i < Points - 1; ++i)
                {
                    DataPoints.Add(new DataPoint(new Frequency(StartFrequency.Value + (stepFrequency * i), StartFrequency.Units, false, isNew, Limits.MinFrequency, Limits.MaxFrequency), new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));
                }
            }

            DataPoints.Add(new DataPoint(StopFrequency, new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));
        }

        /// <summary>
        /// Builds the string for the Compensation Table as a CSV file. 
        /// The CSV file resembles [Frequency], [Level] pairs.
        /// </summary>
        /// <returns>The compensation table string.</returns>
        public string BuildfileCSV()
        {
            string compensationTableFile = "";

            foreach (DataPoint compensationTablePoint in DataPoints)
            {
                // One row per point with invariant formatting. For example, 100 and -3 are written
                // as 0100.0000,-003.0.
                compensationTableFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", compensationTablePoint.Frequency.Value, compensationTablePoint.Level.Value);
            }

            return compensationTableFile;
        }

        /// <summary>
        /// Perform a level shift of all the data points in the compensation table.
        /// This will update all datapoints with the level.
        /// </summary>
        /// <param name="levelShift">The level shift you need to apply for the data points.</param>
        public void LevelShift(double levelShift)
        {
            foreach (DataPoint datapoint in DataPoints)
            {
                // The shift is added to every point. Whether the result must stay inside the level
                // limits depends on the Level setter.
                datapoint.Level.Value += levelShift;
            }
        }

        /// <summary>
        /// Saves the table to disk.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(Filename, BuildfileCSV());
            foreach (DataPoint point in DataPoints) point.New = point.HasChanged = point.Frequency.HasChanged = point.Level.HasChanged = false;
            HasChanged = false;
        }

        /// <summary>
        /// Saves the table to disk with a new file name.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to save.</param>
        public void SaveAs(string filename)
        {
            File.WriteAllText(filename, BuildfileCSV());
            Filename = filename;
            foreach (DataPoint point in DataPoints) point.New = point.HasChanged = point.Frequency.HasChanged = point.Level.HasChanged = false;
            HasChanged = false;
            New = false;
        }

        /// <summary>
        /// Exports the table by serializing its contents to XML or JSON.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to export.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Export(string filename)
        {
            // Grab the file extension.
            string filenameExtension = Path.GetExtension(filename);

            // The extension match is case-sensitive; any other extension writes nothing and
            // returns false.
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
