/*
 * Declares how a file name is turned into a local path or into an external path.
 */
namespace CalriNia
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        string GetExternalFilePath(string filename);

    }
}
