namespace Telvinia.Rtf
{
    /// <summary>
    /// RTF pictures ({\pict ...} groups, written as they are) for field images and edit states.
    /// The art is missing: each is a blank 16x16 PNG placeholder.
    /// </summary>
    internal class pics
    {
        private const string BLANK =
            @"{\pict\pngblip\picw16\pich16\picwgoal240\pichgoal240 " +
            "89504e470d0a1a0a0000000d4948445200000010000000100802000000909168360000001449444154789c63f84f226018d530aa61f86a0000afadfd1fbd3c47f10000000049454e44ae426082}";

        internal static string VAR { get { return BLANK; } }
        internal static string ES_approved { get { return BLANK; } }
        internal static string ES_Question { get { return BLANK; } }
        internal static string ES_NeedsCorr { get { return BLANK; } }
        internal static string ES_Translated { get { return BLANK; } }
        internal static string ES_Edited { get { return BLANK; } }
        internal static string ES_NotEdited { get { return BLANK; } }
    }
}
