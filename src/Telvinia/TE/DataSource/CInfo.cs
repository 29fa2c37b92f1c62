namespace Telvinia.TE.DataSource
{
    /// <summary>
    /// A culture of the file being saved and its index among the cultures to save (-1: the culture
    /// is not saved, its column is copied unchanged).
    /// </summary>
    public class CInfo
    {
        public CultureEntry culture;
        public int pos;

        public CInfo(CultureEntry culture, int pos)
        {
            this.culture = culture;
            this.pos = pos;
        }
    }
}
