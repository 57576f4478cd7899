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
    /// <summary>
    /// A limit pattern: frequency and level points held in a CSV file in the TABLES folder. The
    /// file carries no unit; the levels are in the unit the pattern is opened or created with.
    /// </summary>
    public class LimitPattern : FileBase, ILimitPattern
    {
        // Local members
        private Level level;
        private LimitPatternType type;
        private double offset;
        private ObservableCollection<DataPoint> dataPoints;

        /// <summary>
        /// Constructor for LimitPattern. Used for XML Serialization, by log headers and by limits
        /// built from traces and scans, which all add their points afterwards.
        /// </summary>
        public LimitPattern()
        {
            DataPoints = new ObservableCollection<DataPoint>();
            Limits = new LimitPatternLimits();
            Filename = "";
            New = true;
            HasChanged = false;
        }

        /// <summary>
        /// Builds an evenly spaced pattern in which every point starts at the same level, in the
        /// given level units. Level must be set before BuildDataPoints, which copies its value and
        /// units into each point.
        /// </summary>
        public LimitPattern(string name, double startFrequency, double stopFrequency, Hertz frequencyUnits, double level, int points, LevelUnits levelUnits, bool isNew)
        {
            Limits = new LimitPatternLimits();

            Name = name;
            Type = LimitPatternType.Pattern;
            StartFrequency = new Frequency(startFrequency, frequencyUnits, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            StopFrequency = new Frequency(stopFrequency, frequencyUnits, false, isNew, Limits.MinFrequency, Limits.MaxFrequency);
            Level = new Level(level, levelUnits, isNew, 0, Limits.MinLevel, Limits.MaxLevel);
            this.Points = points;
            BuildDataPoints(isNew);
            // New is set after the points are built because the New setter also passes the flag
            // down to Level and to every point.
            New = isNew;
            HasChanged = isNew;
        }

        ~LimitPattern()
        {
            dataPoints = null;
            level = null;
        }

        #region Events

        /// <summary>
        /// Hooks each added point so an edit to one point marks the pattern as changed, and
        /// unhooks each removed point.
        /// </summary>
        private void DataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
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
        /// Gets and sets the level of the pattern; its Units are the level units of every point.
        /// </summary>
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
        /// Gets and sets whether the limit is a single line or a multi-point pattern.
        /// </summary>
        public LimitPatternType Type
        {
            get => type;
            set
            {
                type = value;
                this.OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Gets and sets the level offset in dB that a log header adds to each of its limit levels.
        /// </summary>
        public double Offset
        {
            get => offset;
            set
            {
                offset = value;
                this.OnPropertyChanged("Offset");
            }
        }

        /// <summary>
        /// List of frequencies and levels within the limit pattern
        /// </summary>
        public ObservableCollection<DataPoint> DataPoints
        {
            get => dataPoints;
            set
            {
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
        /// Hidden from serialization, so a pattern read back from XML or JSON keeps the New value
        /// set by its constructor.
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
                // checks agree with the pattern.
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
            // A bubble sort that swaps the values inside each point rather than moving the points,
            // so the view model rows stay matched to their points.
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
                        // IsFixed travels with the frequency.
                        double tmp_frequency = DataPoints[b + 1].Frequency.Value;
                        bool tmp_fixed = DataPoints[b + 1].Frequency.IsFixed;
                        double tmp_value = DataPoints[b + 1].Level.Value;

                        DataPoints[b + 1].Frequency.Value = DataPoints[b].Frequency.Value;
                        DataPoints[b + 1].Frequency.IsFixed = DataPoints[b].Frequency.IsFixed;
                        DataPoints[b + 1].Level.Value = DataPoints[b].Level.Value;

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
        /// Loads a Limit Pattern from a string into this class. Typically from a file.
        /// </summary>
        /// <param name="fileString">The file in string form, one "frequency,level" row per point.</param>
        /// <param name="filename">The filename, this can be ignored if not a file.</param>
        /// <param name="levelUnits">The units of the levels, as the file carries none.</param>
        /// <param name="isNew">True to mark the loaded pattern as new.</param>
        /// <param name="import">True to import from a file, false to reload from disk.</param>
        /// <returns>Returns an instance of this class.</returns>
        /// <exception cref="Exception">Thrown if invalid data occurs while loading.</exception>
        public static LimitPattern LoadFromString(string fileString, string filename, LevelUnits levelUnits, bool isNew, bool import)
        {
            // Rows are parsed with the invariant culture, as BuildfileCSV writes them. A row with
            // fewer than two columns throws, and this includes a blank line inside the text.
            LimitPattern limitPattern = new LimitPattern();
            limitPattern.Filename = filename;
            limitPattern.Name = filename;
            limitPattern.Type = LimitPatternType.Pattern;

            Hertz unitsSelected = Hertz.MHz;
            double previousFrequency = 0;

            string[] dataLines = fileString.Trim().Split('\n');
            // Points counts every line read, even those beyond MaxPoints that are not loaded.
            limitPattern.Points = dataLines.Length;
            for (int i = 0; i < dataLines.Length; ++i)
            {
                string[] fields = dataLines[i].Split(',');

                if (fields.Length < 2)
                {
                    throw new Exception(Properties.Resources.LimitPatternFileNotValid);
                }

                double lineFrequency = Convert.ToDouble(fields[0], CultureInfo.InvariantCulture);
                double lineLevel = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);

                if (import)
                {
                    // Only an import checks the frequency range and strictly rising order. A
                    // reload from disk skips these checks but still checks every level.
                    if (lineFrequency < limitPattern.Limits.MinFrequency || lineFrequency > limitPattern.Limits.MaxFrequency)
                    {
                        throw new Exception($"{Properties.Resources.ErrorFrequencyOutOfRange}\r\n{lineFrequency} not between {limitPattern.Limits.MinFrequency} and {limitPattern.Limits.MaxFrequency}");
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

                if (lineLevel < limitPattern.Limits.MinLevel || lineLevel > limitPattern.Limits.MaxLevel)
                {
                    throw new Exception($"{Properties.Resources.ErrorLevelOutOfRange}\r\n{lineLevel} not between {limitPattern.Limits.MinLevel} and {limitPattern.Limits.MaxLevel}");
                }

                // The first line also sets the pattern-wide Level and StartFrequency.
                if (i == 0)
                {
                    limitPattern.StartFrequency = new Frequency(lineFrequency, unitsSelected, false, isNew, limitPattern.Limits.MinFrequency, limitPattern.Limits.MaxFrequency);
                    limitPattern.Level = new Level(lineLevel, levelUnits, isNew, 0, limitPattern.Limits.MinLevel, limitPattern.Limits.MaxLevel);
                }

                limitPattern.DataPoints.Add(new DataPoint(new Frequency(lineFrequency, unitsSelected, false, isNew, limitPattern.Limits.MinFrequency, limitPattern.Limits.MaxFrequency), new Level(lineLevel, levelUnits, isNew, 0, limitPattern.Limits.MinLevel, limitPattern.Limits.MaxLevel), limitPattern.Limits, isNew));

                previousFrequency = lineFrequency;

                // Loading stops at MaxPoints.
                if (limitPattern.DataPoints.Count >= limitPattern.Limits.MaxPoints)
                {
                    break;
                }
            }

            // The last point loaded sets the StopFrequency, also when loading stopped at MaxPoints.
            limitPattern.StopFrequency = new Frequency(previousFrequency, unitsSelected, false, isNew, limitPattern.Limits.MinFrequency, limitPattern.Limits.MaxFrequency);

            limitPattern.HasChanged = isNew;
            // Set again so that the flag reaches the level and the points added since.
            limitPattern.New = isNew;

            return limitPattern;
        }

        /// <summary>
        /// Builds the evenly spaced data points of a new pattern, each at the pattern's level.
        /// </summary>
        /// <param name="isNew">True to mark as new, otherwise false.</param>
        private void BuildDataPoints(bool isNew)
        {
            DataPoints = new ObservableCollection<DataPoint>();
            DataPoints.Add(new DataPoint(StartFrequency, new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));

            if (Points > 2)
            {
                // For example, start 1, stop 11 and Points 3 give a step of 5 and points at 1, 6
                // and 11.
                double stepFrequency = (StopFrequency.Value - StartFrequency.Value) / (Points - 1);

                for (int i = 1; i < Points - 1; ++i)
                {
                    DataPoints.Add(new DataPoint(new Frequency(StartFrequency.Value + (stepFrequency * i), StartFrequency.Units, false, isNew, Limits.MinFrequency, Limits.MaxFrequency), new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));
                }
            }

            DataPoints.Add(new DataPoint(StopFrequency, new Level(Level.Value, Level.Units, isNew, 0, Limits.MinLevel, Limits.MaxLevel), Limits, isNew));
        }

        /// <summary>
        /// Builds the string for the Limit Pattern as a CSV file of [Frequency], [Level] pairs.
        /// </summary>
        /// <returns>The limit pattern string.</returns>
        private string BuildfileCSV()
        {
            string limitPatternFile = "";

            foreach (DataPoint limitPatternPoint in DataPoints)
            {
                // One row per point with invariant formatting. For example, 100 and -3 are written
                // as 0100.0000,-003.0.
                limitPatternFile += string.Format(CultureInfo.InvariantCulture, "{0:0000.0000},{1:+000.0;-000.0}\r\n", limitPatternPoint.Frequency.Value, limitPatternPoint.Level.Value);
            }

            return limitPatternFile;
        }

        /// <summary>
        /// Perform a level shift of all the data points in the limit pattern.
        /// </summary>
        /// <param name="levelShift">The level shift you need to apply for the data points.</param>
        public void LevelShift(double levelShift)
        {
            foreach (DataPoint datapoint in DataPoints)
            {
                datapoint.Level.Value += levelShift;
            }
        }

        /// <summary>
        /// Saves the pattern to disk.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(Filename, BuildfileCSV());
            foreach (DataPoint point in DataPoints) point.New = point.HasChanged = point.Frequency.HasChanged = point.Level.HasChanged = false;
            HasChanged = false;
        }

        /// <summary>
        /// Saves the pattern to disk with a new file name.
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
        /// Exports the pattern by serializing its contents to XML or JSON.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to export.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Export(string filename)
        {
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

        /// <summary>
        /// Makes a deep copy of the pattern, so edits to the copy leave this pattern unchanged. A
        /// pattern read from a log header has points only, so the copy takes its start and level
        /// from the first point and its stop from the last.
        /// </summary>
        /// <returns>The copy.</returns>
        public LimitPattern Duplicate()
        {
            LimitPattern duplicate = new LimitPattern
            {
                Filename = Filename,
                Name = Name,
                Points = Points,
                Enabled = Enabled,
                Type = Type,
                Offset = Offset,
                Limits = Limits
            };

            foreach (DataPoint point in DataPoints)
            {
                duplicate.DataPoints.Add(new DataPoint(Frequency.Clone(point.Frequency), Level.Clone(point.Level), point.Limits, point.New));
            }

            duplicate.StartFrequency = Frequency.Clone(StartFrequency ?? DataPoints[0].Frequency);
            duplicate.StopFrequency = Frequency.Clone(StopFrequency ?? DataPoints[DataPoints.Count - 1].Frequency);
            duplicate.Level = Level.Clone(Level ?? DataPoints[0].Level);
            duplicate.HasChanged = HasChanged;
            duplicate.New = New;

            return duplicate;
        }

        #endregion
    }
}
