namespace Telvinia.Globalization
{
    public static class CultureFormatter
    {
        public static string getFormattedCul(Cul cul)
        {
            string tmp = string.Format("{0, -4} / {1}", cul.IetfLanguageTag, cul.DisplayName);
            return tmp;
        }
    }
}
