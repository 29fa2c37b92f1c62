/*
 * Members a managed header entry exposes: count, entry id and two usage flags.
 */
namespace Telvinia.Rtf
{
    public interface IManageableEntry
    {
        int Count { get; set; }
        int EntryID { get; set; }
        bool useEntry { get; set; }
        bool forceIdUse { get; set; }
    }
}
