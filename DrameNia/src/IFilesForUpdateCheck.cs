/*
 * Declares access to a file set as full paths and file names.
 */
namespace DrameNia
{
    public interface IFilesForUpdateCheck
    {
        string[] getFullFilepaths();
        string[] getFilenames();
    }
}
