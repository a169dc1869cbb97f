/*
 * Pairs a file path with a mode name as two fields that cannot be changed after construction.
 */
namespace GARDENIA.Common
{
    public class FilePathModeNamePair
    {
        public readonly string filePath;
        public readonly string modeName;

        public FilePathModeNamePair(string path, string name)
        {
            filePath = path;
            modeName = name;
        }
    }
}
