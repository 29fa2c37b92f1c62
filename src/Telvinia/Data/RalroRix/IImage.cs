/*
 * Contract for an object embedded in a document. It reports its size for a Graphics and draws
 * itself through two methods that each return a Size. It can also supply information selected by
 * ImageInformationType.
 */
using System;

namespace Telvinia.Data.RalroRix
{
	public enum ImageInformationType
	{
		Control,
		Text,
		Unknown,
		Path
	}

	public interface IImage : ICloneable
	{
		bool HasInformation { get; }

		System.Drawing.Size GetSize(System.Drawing.Graphics g);

		System.Drawing.Size DrawGDI(System.Drawing.Graphics g, int x, int y, System.Drawing.Rectangle clip);

		System.Drawing.Size Draw(System.Drawing.Graphics g, int x, int y, System.Drawing.Rectangle clip);

		object GetInformation(ImageInformationType type);
	}
}
