/*
 * Field kinds; FieldImageWinCCflex fills, labels and describes only Tag and Textlist.
 */
namespace Telvinia.Data.RalroRix
{
	public enum FieldType
	{
		Tag,
		Textlist,
		Placeholder,
		Unknown
	}
}
