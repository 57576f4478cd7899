namespace SoldaNex.Models
{
    /// <summary>
    /// A level offset from a log file header and whether it is on. Starts off at 0 dB.
    /// </summary>
    public class Offset
    {
        /// <summary>Initializes a new instance of the <see cref="Offset"/> class.</summary>
        public Offset()
        {
            LogFileLimits limits = new LogFileLimits();
            level = new Level(0, LevelUnits.dB, false, 0, limits.MinLevel, limits.MaxLevel);
        }

        private bool enabled;

        /// <summary>
        /// Gets or sets a value indicating whether the offset is on.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        private Level level;

        /// <summary>
        /// Gets or sets the offset level.
        /// </summary>
        public Level Level
        {
            get => level;
            set => level = value;
        }
    }
}
