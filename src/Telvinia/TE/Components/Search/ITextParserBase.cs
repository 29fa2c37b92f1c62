using Telvinia.Data.RalroRix;
namespace Telvinia.TE.Components.Search
{
    public interface ITextParserBase
    {
        /// <summary>
        ///     Create an IDocument from two given strings
        /// </summary>
        /// <param name="s1">string that represents the original</param>
        /// <param name="s2">string that represents the translation</param>
        /// <returns>A complete IDocument object</returns>
        IDocument CreateDocument(string s1, string s2);
    }
}
