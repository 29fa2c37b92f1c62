/*
 * Concrete positions: a shared EmptyPosition whose line and column are int.MinValue, and an
 * internal Position whose equality and hash use only Line and Column.
 */
namespace Telvinia.Data {
	using System;
	using System.Drawing;

	[Serializable()]
	public abstract class IPosition:IPositionRO {
		protected IPosition() { }
	}
	[Serializable()]
	public class EmptyPosition : IPosition {
		public static EmptyPosition Instance {
			get {
				return EmptyPosition._i;
			}
		}
		/// <summary>
		/// There is one shared instance and its setters are public, so a change made through
		/// Instance is seen by every user.
		/// </summary>
		private static EmptyPosition _i=new EmptyPosition();
		protected EmptyPosition() {
			Column=int.MinValue;
			Line=int.MinValue;
		}

		#region IPosition Members

		public override int Column { get; set; }
		public override int Line { get; set; }

		public override int offset { get; set; }
		public override Point toPoint() {
			return new Point(Column,Line);
		}
		#endregion
	}
	[Serializable()]
	internal class Position:IPosition {
		#region IPosition Members

		public override System.Drawing.Point toPoint() {
			return new Point(Column,Line);
		}
		public static readonly IPosition Empty=PositionFactory.Create(-1,-1);
		protected internal Position(int line,int column) {
			Column=column;
			Line=line;
		}
		protected internal Position(IPosition pos): this(pos.Line,pos.Column) {
		}

		#region IPosition Members
		public override int Line { get; set; }
		public override int Column { get; set; }

		public override int offset { get; set; }
		public override string ToString() {
			return string.Format("[Position: Line = {0}, Column = {1}]",Line,Column);
		}
		#endregion
		public override bool Equals(object obj) {
			IPosition pos=obj as IPosition;
			if(pos==null) {
				return false;
			}
			// Two positions are equal when Line and Column match; offset is ignored, and obj may
			// be any IPosition subclass.
			if(Line==pos.Line && Column==pos.Column)
				return true;
			return false;
		}
		public override int GetHashCode() {
			// This is the XOR of the two values, so (2,3) and (3,2) share the hash code 1.
			return Line.GetHashCode() ^ Column.GetHashCode();
		}
		public event EventHandler Changed;
		#endregion
	}
}
