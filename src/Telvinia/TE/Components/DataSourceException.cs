/*
 * Signals a data-source failure with a Message built when it is read. The Message starts with a
 * localized default text. When the caller's message is not empty, it follows after a colon and a
 * line break. The inner exception's full text is added only while a debugger is attached.
 */
using System;
using System.Diagnostics;
using static Telvinia.Globalization.LanguageTexts;

namespace Telvinia.TE.Components 
{
	public class DataSourceException : Exception
	{
		
		string message;
		Exception inner;
		
		public DataSourceException()
		      : base()
		{
			message = "";
			inner = null;
		}
		
		public DataSourceException(string message)
		      : base()
		{
			this.message = message;
			this.inner = null;
		}
		
		public DataSourceException(string message, Exception inner)
		      : base(message, inner)
		{
			this.message = message;
			this.inner = inner;
		}
		
		public override string Message {
			get {
				string msg = DefaultTexts.GetText("exception.DataSource");
				if (message != "") {
					msg =  msg + ":\n" + message;
				}
				if (Debugger.IsAttached && inner != null) {
					msg = msg + "\n\n" + inner.ToString();
				}
				return msg;
			}
		}
		
		public Exception InnerException {
			get {
				return inner;
			}
		}
	}
}
