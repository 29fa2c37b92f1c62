/*
 * Plain field record of size limits in pixels, characters and lines, tied to a font by id.
 */
namespace Telvinia.TE.XML
{
    public struct TELVINIAXmlLength
    {
        public string Id;
        public int Width;
        public int Height;
        public int Chars;
        public int Lines;
        public string FontId;
    }
}
