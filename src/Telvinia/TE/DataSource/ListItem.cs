/*
 * Pairs a display text with a value of any type. Both are set once in the constructor and are only
 * exposed through read-only properties.
 */
namespace Telvinia.TE.DataSource
{
    public class ListItem<T>
    {
        private string m_text;
        private T m_data;

        public ListItem( string text, T data )
        {
            m_text = text;
            m_data = data;
        }

        public string Text
        {
            get
            {
                return m_text;
            }
        }

        public T Data
        {
            get
            {
                return m_data;
            }
        }
    }
}
