/*
 * Plain holder of three public strings: src_original, src_replace and dest.
 */
namespace Telvinia.TE.Components
{
    public class SubstitutionEntry
    {
        public string src_original, src_replace, dest;
    }
}
