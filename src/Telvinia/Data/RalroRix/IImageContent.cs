/*
 * Editable, cloneable image store keyed by IPosition. It adds edits addressed by line and column
 * to the read-only queries: inserting images, splitting and joining lines, removing ranges or
 * whole lines, and moving images.
 */
using System;
using System.Collections.Generic;

namespace Telvinia.Data.RalroRix
{
    public interface IImageContent : IImageContentReadonly, ICloneable
    {
        Dictionary<IPosition, ImageEntry> Images { get; }

        void Insert(IPosition pos, IImage image);

        void InsertNewLine(int line, int column);

        void ConcatLines(int first, int firstlength, int second);

        void Remove(int line, int column, int length);

        void RemoveLine(int line);

        void MoveImages(int line, int column, int length);
    }
}
