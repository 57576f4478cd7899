namespace SoldaNex.Models
{
    /// <summary>
    /// A scan: the same file format as a trace, with any number of points.
    /// </summary>
    public class Scan : Trace
    {
        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected Scan()
        {
        }

        /// <summary>
        /// An empty scan with its memo. The header stays null until the scan is loaded.
        /// </summary>
        public Scan(string memo, string memoFile, bool isNew)
            : base(memo, memoFile, isNew)
        {
        }

        /// <summary>
        /// Reads a scan file: the header, then the points after its last line.
        /// </summary>
        public static new Scan LoadFromString(string fileString, string filename, string memo, string memoFile, bool isNew)
        {
            Scan scan = new Scan(memo, memoFile, isNew);
            scan.Read(fileString, filename, Properties.Resources.ScanInvalidFile);
            return scan;
        }
    }
}
