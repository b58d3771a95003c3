/*
 * Holds zip and target paths, plus whether to delete the zip once it is extracted.
 */
namespace evranex.com.magic.vo.backgroundTasks
{
    public class UnzipTaskVO
    {
        public string ZipFilePath;
        public string UnzipPath;
        public bool DeleteZipAfterExtraction;
    }
}
