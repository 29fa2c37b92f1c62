/*
 * UTF16 is another name for UCS2LittleEndian, and Other means no byte order mark was recognised.
 */
namespace Telvinia.IO.Stream
{
    public enum FileEncoding
    {
        UCS2BigEndian, UCS2LittleEndian, UTF8, Other,
        UTF16 = UCS2LittleEndian
    }
}
