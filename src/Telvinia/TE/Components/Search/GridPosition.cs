/*
 * Holds where a search hit sits: a grid row and column, plus start and end marker indexes inside
 * the cell text, with Length as end minus start. The setters are open only to derived types and
 * the same assembly.
 */
using System.ComponentModel;

namespace Telvinia.TE.Components.Search
{
    public class GridPosition
    {
        [Description("Zeilenindex des Grids")]
        public int Row { get; protected internal set; }

        [Description("Spaltenindex des Grids")]
        public int Col { get; protected internal set; }

        [Description("Startmarkerindex des Zellinhalts")]
        public int StartIndex { get; protected internal set; }

        [Description("Endmarkerindex des Zellinhalts")]
        public int EndIndex { get; protected internal set; }

        public int Length { get { return EndIndex - StartIndex; } }
    }
}
