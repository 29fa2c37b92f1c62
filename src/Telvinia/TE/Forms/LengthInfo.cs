/*
 * Length limits of one length reference: maximal pixel width/height (measured with Font),
 * maximal characters and lines. A value of 0 means no limit.
 */
namespace Telvinia.TE.Forms {
    public class LengthInfo {
        public string ID;
        public int MaxWidth;
        public int MaxHeight;
        public int MaxChars;
        public int MaxLines;
        public FontCalc Font;
    }
}
