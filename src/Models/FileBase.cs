using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// Class FileBase.
    /// Implements the <see cref="MVVMHelperCore.ModelBase" />
    /// </summary>
    /// <seealso cref="MVVMHelperCore.ModelBase" />
    public abstract class FileBase : ModelBase
    {
        /// <summary>
        /// Filename starts empty rather than null; Name, StartFrequency and StopFrequency start
        /// null.
        /// </summary>
        public FileBase()
        {
            Filename = "";
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="FileBase"/> class.
        /// </summary>
        ~FileBase()
        {
            // Null out the references for start and stop frequencies
            startFrequency = null;
            // Only the references are dropped here; no subscriptions are released.
            stopFrequency = null;
        }

        private bool enabled;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FileBase" /> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
        /// <summary>
        /// Limits is excluded from both XML and JSON, so it is never restored by deserialization
        /// and has to be assigned afterwards.
        /// </summary>
        private ILimits limits;

        /// <summary>
        /// Gets the limits.
        /// </summary>
        /// <value>The limits.</value>
        [XmlIgnore]
        [JsonIgnore]
        public ILimits Limits
        {
            get => limits;
            set
            {
                limits = value;
                OnPropertyChanged(nameof(Limits));
            }
        }

        string filename;

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        public string Filename
        {
            get => filename;
            set
            {
                filename = value;
                OnPropertyChanged(nameof(Filename));
            }
        }

        private string name;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private int points;

        /// <summary>
        /// Gets or sets the points.
        /// </summary>
        /// <value>The points.</value>
        public int Points
        {
            get => points;
            set
            {
                points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// Gets or sets the start frequency.
        /// </summary>
        /// <value>The start frequency.</value>
        private Frequency startFrequency;
        /// <summary>
        /// The setter raises change notification and accepts null.
        /// </summary>
        public Frequency StartFrequency
        {
            get => startFrequency;
            set
            {
                startFrequency = value;
                OnPropertyChanged("StartFrequency");
            }
        }

        /// <summary>
        /// Gets or sets the stop frequency.
        /// </summary>
        /// <value>The stop frequency.</value>
        private Frequency stopFrequency;
        public Frequency StopFrequency
        {
            get => stopFrequency;
            set
            {
                stopFrequency = value;
                OnPropertyChanged("StopFrequency");
            }
        }
    }
}
