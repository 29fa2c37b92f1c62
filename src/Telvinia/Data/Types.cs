/*
 * Declares shared filter enums, the document-segment interfaces and a change record. None of these
 * types carries logic.
 */
using System;
using System.Collections.Generic;

using System.Data;

namespace Telvinia.Data
{
    public enum FilterFunction
    {
        Unknown,
        Trim
    }

    public enum FilterAggregate
    {
        None,
        Sum,
        Avg,
        Min,
        Max,
        Count,
        StDev,
        Var
    }

    /// <summary>
    /// Filter.Matches reads these values. FromStart, FromEnd and Indifferent build an escaped,
    /// case-insensitive regex anchored at the start, at the end, or not at all, while Complete is
    /// an exact, case-sensitive string comparison.
    /// </summary>
    public enum FilterMatchType
    {
        FromStart,
        FromEnd,
        Indifferent,
        Complete
    }

    public interface IDocSegmentRO : IComparable, ICloneable
    {
        IPositionRO StartPos { get; }
        IPositionRO StopPos { get; }

        int Start { get; }
        int Stop { get; }
        int ID { get; }
        int Length { get; }

        bool NotEmpty { get; }
        bool Empty { get; }

        event EventHandler Changed;
        void Select(int ooffset, int noffset);
        void Reset();

        bool Intersects(IDocSegmentRO seg);
        bool Intersects(int i1, int i2);
    }

    /// <summary>
    /// Redeclares the position and length members with new to add setters, so a segment can be
    /// exposed as IDocSegmentRO while this interface allows writes.
    /// </summary>
    public interface IDocSegment : IDocSegmentRO
    {
        new IPositionRO StartPos { get; set; }
        new IPositionRO StopPos { get; set; }

        new int Start { get; set; }
        new int Stop { get; set; }
        new int Length { get; set; }
    }

    public interface IRowCache<K>
    {
        List<DataRow> Rows { get; }
    }

    /// <summary>
    /// One recorded value change: the key of the row, the column name, and the values before and
    /// after.
    /// </summary>
    struct HistoryChangeNode
    {
        public object ID;
        public string Column;
        public object OldValue;
        public object NewValue;
    }
}
