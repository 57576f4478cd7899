using System.Text.Json.Serialization;
using System.Xml.Serialization;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// Base of the points of tables, patterns and markers: the limits the point is held within.
    /// New and Changed() come from ModelBase and are overridden by each point.
    /// </summary>
    public abstract class PointBase : ModelBase
    {
        private ILimits limits;

        /// <summary>
        /// Gets or sets the limits.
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
    }
}
