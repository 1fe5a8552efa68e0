/*
 * Makes a string usable as a file name by replacing each character that is invalid in file names
 * with an underscore.
 */
using System.IO;
using System.Linq;

namespace LordaLin.Imms.Wpf.Utilities
{
    public static class FileNameValidator
    {
        public static string GetSafeFilename(string filename)
        {
            if (!IsValidName(filename))
            {
                // Splitting on every invalid character and joining with "_" swaps each one, for
                // example "a?b" becomes "a_b". A null name throws here, and a blank name comes
                // back unchanged.
                return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
            }
            return filename;
        }

        private static bool IsValidName(string fileName)
        {
            return
                !string.IsNullOrWhiteSpace(fileName)
                && Path.GetInvalidFileNameChars().All(c => !fileName.Contains(c));
        }
    }
}
