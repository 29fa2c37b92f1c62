/*
 * Locates files beside the executing assembly and supplies an XmlUrlResolver that sends every DTD
 * reference to one such local file. GetXmlResolver builds the path the same way GetSchemaPath does
 * and hands it to LocalDTDResolver.
 */
using System;
using System.IO;
using System.Xml;

namespace Telvinia.TE.DataSource
{
    internal class LocalDTDResolver : XmlUrlResolver
    {
        private string systementry;
        public LocalDTDResolver(string systementry)
        {
            this.systementry = systementry;
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // The match on the trailing "dtd" ignores case and ignores baseUri, so any DTD
            // reference resolves to the same file; other URIs fall through to the default
            // resolution.
            if (relativeUri.ToLowerInvariant().EndsWith("dtd"))
            {
                return new Uri(new Uri("file:///" + systementry).AbsoluteUri);
            }
            return base.ResolveUri(baseUri, relativeUri);
        }
    }

    internal sealed class XmlValidation
    {
        public static string GetSchemaPath(string filename)
        {
            return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), filename);
        }

        public static XmlResolver GetXmlResolver(string filename)
        {
            return new LocalDTDResolver(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), filename));
        }
    }
}
