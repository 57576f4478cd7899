// Stand-in for the vendor's unpublished MVVMHelperCore library: the ModelBase class that every
// SoldaNex model derives from. Only the members the program calls are here.
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;

namespace MVVMHelperCore
{
    /// <summary>
    /// Base of the models: property change notification, the changed flag and XML/JSON export.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool hasChanged;

        /// <summary>
        /// Set when the object is edited; raises "HasChanged" so that owners can follow edits.
        /// </summary>
        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public bool HasChanged
        {
            get => hasChanged;
            set
            {
                hasChanged = value;
                OnPropertyChanged(nameof(HasChanged));
            }
        }

        private bool isNew;

        /// <summary>
        /// True for an object that has not been saved to a file yet.
        /// </summary>
        [XmlIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public virtual bool New
        {
            get => isNew;
            set
            {
                isNew = value;
                OnPropertyChanged(nameof(New));
            }
        }

        /// <summary>
        /// Indicates if the object has changed since the last save.
        /// </summary>
        public abstract bool Changed();

        /// <summary>
        /// Serializes an object to XML text with the XmlSerializer of its runtime type.
        /// </summary>
        protected static string SerializeToXml(object value)
        {
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            using StringWriter writer = new Utf8StringWriter();
            serializer.Serialize(writer, value);
            return writer.ToString();
        }

        /// <summary>
        /// Declares UTF-8 in the XML, the encoding File.WriteAllText writes the text in.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }

        /// <summary>
        /// Serializes an object to indented JSON text.
        /// </summary>
        protected static string SerializeToJson(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType(), new JsonSerializerOptions { WriteIndented = true });
        }
    }
}
