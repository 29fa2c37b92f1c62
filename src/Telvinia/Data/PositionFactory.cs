/*
 * Builds Position instances from a line and column or another position.
 */
namespace Telvinia.Data {
	public static class PositionFactory {
		public static IPosition Create(int line, int column) {
			return new Position(line,column);
		}
		public static IPosition Create(IPosition pos) {
			return new Position(pos);
		}
	}
}
