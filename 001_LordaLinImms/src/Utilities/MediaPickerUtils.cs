/*
 * Builds a path in a folder that no existing file uses, adding .jpg or .mp4 when the name lacks an
 * extension and a numbered suffix on a clash.
 */
namespace LordaLin.Imms.Utilities
{
    public static class MediaPickerUtils
    {
        public static string GetUniquePath(string folder, string name, bool isPhoto)
        {
            var extension = Path.GetExtension(name);
            if (extension == string.Empty)
            {
                extension = isPhoto ? ".jpg" : ".mp4";
            }

            name = Path.GetFileNameWithoutExtension(name);

            var newFileName = name + extension;
            var i = 1;
            // If a.jpg and a_1.jpg exist, the name "a.jpg" yields a_2.jpg.
            while (File.Exists(Path.Combine(folder, newFileName)))
                newFileName = name + "_" + (i++) + extension;

            return Path.Combine(folder, newFileName);
        }
    }
}
