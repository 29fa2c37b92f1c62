/*
 * Read-only image queries by line and column, plus a count; IImageContent extends this interface.
 */
namespace Telvinia.Data.RalroRix
{
	public interface IImageContentReadonly
	{
		IPosition GetNextImagePosition(int line, int column);

		ImageEntry[] GetImages(int line);

		ImageEntry[] GetImages(int line, int column, int length);

		bool HasImageAt(int line, int column, int length);

		int Count { get; }
	}
}
