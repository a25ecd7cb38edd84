/*
 * Lists the two file kinds the time cycle editor distinguishes between.
 */
namespace TimeCycleEditor
{
    public enum TCFileType
    {
        PCFiles,
        ConsoleFiles
    }
}
