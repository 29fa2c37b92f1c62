/*
 * Edit states that TaskRights.IsSupportedEditState filters by task type.
 */
namespace TEMaster
{
    public enum EditState
    {
	NotEdited,
	Edited,
	Translated,
	Question,
	NeedsCorrection,
	Approved,
	PreTranslated
    }
}
