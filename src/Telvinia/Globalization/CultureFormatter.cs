/*
 * Pads the IETF tag left-aligned to four columns, e.g. "en" gives "en   / " followed by the
 * display name.
 */
namespace Telvinia.Globalization
{
    public static class CultureFormatter
    {
        public static string getFormattedCul(Cul cul)
        {
            return string.Format("{0, -4} / {1}", cul.IetfLanguageTag, cul.DisplayName);
        }
    }
}
