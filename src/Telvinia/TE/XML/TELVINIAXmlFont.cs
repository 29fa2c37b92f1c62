/*
 * Plain field record of one font: id, type, face name, size, styles and an existence flag.
 */
namespace Telvinia.TE.XML
{
    public struct TELVINIAXmlFont
    {
        public string Id;
        public string Type;
        public string Name;
        public int Size;
        public bool Bold;
        public bool Italic;
        public bool FontExists;
    }
}
