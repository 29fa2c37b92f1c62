/*
 * Carries an offset and a "multiple" flag as event data; both are fixed at construction and
 * exposed read-only.
 */
using System;

namespace Telvinia.Data.RalroRix
{
	public class FormatEventArgs : EventArgs
	{
		#region Private Member Data 
		
		private int _offset;
		private bool _multiple;
		#endregion

		#region Construction
		
		public FormatEventArgs(int offset, bool multiple)
		{
            _multiple = multiple;
            _offset = offset;
		}
        #endregion

		#region Public Functionality

        /// <summary>
        /// The offset is returned exactly as given, since the constructor does no range check.
        /// </summary>
        public int Offset
        {
            get{ return _offset; }
        }
        public bool Multiple
        {
            get { return _multiple; }
        }
        #endregion
	}
}
