/*
 * A field-only attribute that holds any object; getString returns that object's ToString text.
 */
using System;

namespace Telvinia.Rtf
{
    [AttributeUsage(System.AttributeTargets.Field)]
    class TextTagAttribute : System.Attribute
    {
        protected object value;
        public TextTagAttribute(object o)
        {
            this.value = o;
        }
        protected internal string getString()
        {
            return value.ToString();
        }

    }
}
