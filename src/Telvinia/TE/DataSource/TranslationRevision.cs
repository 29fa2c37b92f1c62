/*
 * Holds one revision of a translated string as plain public fields: source and target text, the
 * revision number and its text, the user, the date and the content type.
 */
using System;
using Telvinia.TE.Components;
using Telvinia.TE.XML;
using System.Windows.Forms;
using Telvinia.TE.Forms;
using Telvinia.Data;
using Telvinia.Spreadsheet;
using Telvinia.DbFactory;
using Telvinia.Globalization;


namespace Telvinia.TE.DataSource
{
    public class TranslationRevision
    {
        public string SourceText;
        public string TargetText;
        public int Revision;
        public string RevisionText;
        public string Username;
        public DateTime Date;
        public TEContentType ContentType;
    }



}
