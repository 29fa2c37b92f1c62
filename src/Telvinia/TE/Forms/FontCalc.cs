/*
 * Subclasses supply text validation and sizing; the base only holds an identifier set at
 * construction.
 */
namespace Telvinia.TE.Forms {
    public abstract class FontCalc {
        string m_id;

        public abstract bool IsValid(string text);
        public abstract System.Drawing.Size CalcSize(string text);

        public string ID {
            get {
                return m_id;
            }
        }

        /// <summary>
        /// The id is stored as given, and null is not rejected.
        /// </summary>
        public FontCalc(string id) {
            m_id = id;
        }
    }
}
