namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// One file that was read into a data source: its name, the application and file type it came
    /// from, the number of texts and its cultures (FileDataSource has exactly one, the database one
    /// per imported file).
    /// </summary>
    public class ImportedFileInfo
    {
        public string FileName;
        public ApplicationType AppType;
        public FileType FileType;
        public int TextCount;
        public CultureCollection Cultures;

        public ImportedFileInfo()
        {
        }
    }
}
