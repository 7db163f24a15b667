/*
 * Pairs an attachment's number with its original file name for the later copy step.
 */
namespace ENGx2HTML
{
    public class FileObject
    {
        public int fileNumber;
        public string fileName;

        public FileObject(int fileNumber, string fileName)
        {
            this.fileNumber = fileNumber;
            this.fileName = fileName;
        }
    }
}
