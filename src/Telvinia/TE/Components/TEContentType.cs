/*
 * Wraps a TEContentTypes value. Both constructors are private, so an instance is built only
 * through ParseContentType, and Value cannot change afterwards. A string is parsed by enum name,
 * so every alias maps to its base member. Null, empty or non-string input yields Unknown.
 */
using System;

using Telvinia.Data;

namespace Telvinia.TE.Components
{
    public enum TEContentTypes
    {
        Unknown = -1, 
        Text = 0,    
        WinCCFlex, 
        TIAV11,   
        DisplayText,
        ToolTip,
        RTF,
        EXPFILE,
        RALSALIOTerm,
        unchecked_normal,
        // other names the parts use for the same types
        None = Unknown, NONE = Unknown, NULL = Unknown, Undefined = Unknown,
        PlainText = Text, Plaintext = Text, PLAIN = Text, REGULARTEXT = Text,
        XMLText = WinCCFlex, WINCCTAGS = WinCCFlex, XML = WinCCFlex, staticlabel = WinCCFlex,
    }

    public class TEContentType
    {
        public TEContentTypes Value { get; private set; }

        private TEContentType() { }
        private TEContentType(TEContentTypes ctype)
        {
            this.Value = ctype;
        }

        public static TEContentType ParseContentType(TEContentTypes stype)
        {
            return new TEContentType(stype);
        }

        public static TEContentType ParseContentType(object stype)
        {
            if (stype is string)
                return ParseContentType(stype as string);

            return new TEContentType(TEContentTypes.Unknown); 
        }

        public static TEContentType ParseContentType(string stype)
        {
            if (String.IsNullOrEmpty(stype))
                return new TEContentType(TEContentTypes.Unknown);

            // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name.
            // A numeric string is accepted as the underlying value.
            return new TEContentType((TEContentTypes)Enum.Parse(typeof (TEContentTypes), stype));
        }

        public bool IsXMLContent
        {
            // Aliases such as XML count too, because they share WinCCFlex's value.
            get { return (Value == TEContentTypes.TIAV11 || Value == TEContentTypes.WinCCFlex); }
        }

        /// <summary>
        /// Aliases share values, so the name printed for such a value may be any one of its names,
        /// such as "XML" rather than "WinCCFlex".
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
