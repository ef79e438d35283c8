/*
 * Static properties that return fixed message texts: a question and title for a save prompt, and
 * two messages about updates.
 */
namespace ZendeTia
{
    /// <summary>
    /// The application's message texts.
    /// </summary>
    public static class TextResource
    {
        public static string Scheduler_QuestionSaveData { get { return "Do you want to save your changes?"; } }
        public static string Scheduler_HeaderSaveData { get { return "Save changes"; } }
        public static string App_MessageUpdateDownloaded { get { return "An update of ZendeTia has been downloaded. Please restart the application to use it."; } }
        public static string App_MessagePlatformNotSupported { get { return "An update of ZendeTia is available, but it needs a newer version of Silverlight. Please update Silverlight."; } }
    }
}
