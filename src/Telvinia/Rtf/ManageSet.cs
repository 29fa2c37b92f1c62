/*
 * Holds one font manager and one colour manager for shared use.
 */
namespace Telvinia.Rtf
{
    internal class ManageSet
    {
        internal Manager<FontTableEntry> font_m = new Manager<FontTableEntry>();
        internal Manager<ColorTableEntry> color_m = new Manager<ColorTableEntry>();
    }
}
