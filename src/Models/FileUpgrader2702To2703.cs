using SoldaNex.ViewModels;
using System.IO;

namespace SoldaNex.Models
{
    /// <summary>
    /// Converts a 2702/1302 settings file in place to the 2703 layout, keeping the original file
    /// under a backup name.
    /// </summary>
    public class FileUpgrader2702To2703
    {
        public static void UpgradeFile(string filename)
        {
            // set by the loader to indicate which instrument the legacy file belongs to
            bool is2702 = false;
            bool is1302 = false;

            WELRATIX2702 welratix2702    = new();
            // The file is loaded and converted before anything on disk is touched, so a bad
            // header, checksum or version throws and leaves the original file untouched.
            WELRATIX2703.PARAMS_STRUCT params_struct2703 = ConvertTo2703(welratix2702.LoadFile(filename, ref is2702, ref is1302));


            // The backup name is chosen just before the move; File.Move throws if that name has
            // appeared in the meantime.
            string backupFileName = GetBackupFilename(filename);

            // move old file to a backup name
            File.Move(filename, backupFileName);

            // write the binary file back to the original filename
            byte[] bytes = WELRATIX2703.BuildBinary(params_struct2703, is2702);
            // The original name now holds the converted file; is2702 comes from the header that
            // LoadFile read.
            File.WriteAllBytes(filename, bytes);

        }

        public static string GetBackupFilename(string filename)
        {
            // add .bak to the filename and check if it exists
            // if it does, add a number to the end of the filename
            // if it doesn't, add .bak to the end of the filename
            string directory = Path.GetDirectoryName(filename);
            string originalFileName = Path.GetFileName(filename);

            // The first backup has no number, and numbering starts at 2, e.g. a.set.bak, then
            // a.set.bak2, then a.set.bak3.
            int count = 2;
            string fileExtension = ".bak";
            string backupSuffix = "";
            string backupFilename = Path.Combine(directory, originalFileName + fileExtension);

            // Each attempt combines the fixed ".bak" name with the current suffix, so an existing
            // backup is never overwritten.
            while (File.Exists(backupFilename + backupSuffix))
            {
                backupSuffix = $"{count}";
                count++;
            }
            return backupFilename + backupSuffix;
        }

        static private WELRATIX2703.PARAMS_STRUCT ConvertTo2703(WELRATIX2702.PARAMS_STRUCT setup)
        {
            WELRATIX2703.PARAMS_STRUCT new_setup = new();
            new_setup.Load(setup);
            return new_setup;
        }
    }
}
