namespace Telvinia.Data {
	using System;

	public static class SelectionFactory {
		public static GeneralSelection CreateFromOffsetAndLength(int offset, int length, int id = -1) {
			return CreateFromStartAndStop(offset, offset+length, id);
		}

		public static GeneralSelection CreateFromStartAndStop(int start, int stop, int id = -1) {
			return new GeneralSelection(start, stop, id);
		}
		public static GeneralSelection Create() {
			return new GeneralSelection();
		}
	}
	[Serializable()]
	public class GeneralSelection : IDocSegment, IComparable, ICloneable {
		internal const int NullID=-1;
		internal GeneralSelection(): this(0, 0) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralSelection"/> class.
		/// </summary>
		/// <param name="start">the start</param>
		/// <param name="stop">the stop</param>
		internal GeneralSelection(int start,int stop) : this(start,stop,0){ }
		internal GeneralSelection(int start, int stop, int id) {
			if(start<0 | stop<0)
				throw new ArgumentException("index below zero!");
			if(start > stop)
				throw new ArgumentException("first ge/g second!");
			ID=id;
			this.Start=start;
			this.Stop=stop;
		}
		protected void onChanged() {
			if(Changed!=null) Changed(this,EventArgs.Empty);
		}


		public int ID { get; internal set; }

		public event EventHandler Changed;

		/// <summary>
		/// Selects the specified amount of characters at the specified position
		/// </summary>
		/// <param name="offset">the start position</param>
		/// <param name="length">the length of the range to be selected</param>
		public void Select(int offset, int length) {
			Start=offset;
			Length=length;
			onChanged();
		}

		/// <summary>
		/// Resets the selection start and end so they are equal to its current position
		/// </summary>
		public void Reset() {
			Start=-1;
			Length=0;
			onChanged();
		}

		/// <summary>
		/// gets the first index of the selection
		/// </summary>
		public int Start { get; set; }
		public int Stop { get; set; }
		public IPositionRO StartPos { get; set; }
		public IPositionRO StopPos { get; set; }

		#region IDocSegment 

		public int Length {
			get {
				return Stop-Start;
			}
			set {
				Stop=Start+value;
			}
		}

		/// <summary>
		/// Gets the NotEmpty.
		/// </summary>
		public bool NotEmpty {
			get {
				return Length>0;
			}
		}

		/// <summary>
		/// Gets the Empty.
		/// </summary>
		public bool Empty {
			get {
				return !NotEmpty;
			}
		}
		#endregion
		/// <summary>
		/// Determines if both selections intersect
		/// </summary>
		/// <param name="ohter">the other selection</param>
		/// <returns>true if one (or plurall) character is the same, false otherwise</returns>
		public bool Intersects(IDocSegmentRO ohter) {
			if(this.Start<ohter.Start)
				return this.Stop>ohter.Start;
			return this.Start<ohter.Start+ohter.Length;
		}


		/// <summary>
		/// Determines if the selection intersects the given range
		/// </summary>
		/// <param name="start">the start of the range</param>
		/// <param name="stop">the stop of the range</param>
		/// <returns>true if one (or plurall) character is tohe same, false otherwise</returns>
		public bool Intersects(int start,int stop) {
			return Intersects(new GeneralSelection(start,stop));
		}

		#region IComparable Members

		/// <summary>
		/// Determines if the given selections are equal, greater than or lesser than this selection
		/// </summary>
		/// <param name="obj">the object of type SegmentNode to be compared with</param>
		/// <returns>-1 if the given object is greater than this, 0 if equals, 1 otherwise</returns>
		public int CompareTo(object obj) {
			IDocSegmentRO other=obj as IDocSegmentRO;
			if(this.Start<other.Start)
				return -1;
			if(this.Start> other.Start)
				return 1;

			if(this.Stop<other.Stop)
				return -1;

			if(this.Stop> other.Stop)
				return 1;

			return 0; //equal
		}

		#endregion

		#region ICloneable Members

		public object Clone() {
			return new GeneralSelection(this.Start,this.Stop,this.ID);
		}

		#endregion
	}
}
