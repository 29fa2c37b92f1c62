using System.Drawing;

namespace TranslationEditor3
{
    /// <summary>
    /// Initialization parameters of a bulk operation or bulk filter, built by
    /// <see cref="BulkDelegateInitFact.CreateIniObject"/> from its text, image, delegate, index and licence maps.
    /// </summary>
    public class BulkDelegateInit
    {
        /// <param name="texts">MenuTextKey, MenuItemName, ProgressKey, ConfirmDialogText, ConfirmDialogHeader,
        /// AutoRevisionDescriptionPre, AutoRevisionDescriptionPost</param>
        public BulkDelegateInit(string[] texts)
        {
            MenuTextKey = texts[0];
            MenuItemName = texts[1];
            ProgressKey = texts[2];
            ConfirmDialogText = texts[3];
            ConfirmDialogHeader = texts[4];
            AutoRevisionDescriptionPre = texts[5];
            AutoRevisionDescriptionPost = texts[6];
        }

        public string MenuTextKey { get; set; }
        public string MenuItemName { get; set; }
        public string ProgressKey { get; set; }
        public string ConfirmDialogText { get; set; }
        public string ConfirmDialogHeader { get; set; }
        public string AutoRevisionDescriptionPre { get; set; }
        public string AutoRevisionDescriptionPost { get; set; }
        public Image Icon { get; set; }
        public IBareDelegate Delegate { get; set; }
        public int InsertionIndex { get; set; }
        public bool[] LicenseMap { get; set; }
    }
}
