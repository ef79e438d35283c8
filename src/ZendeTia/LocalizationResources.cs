/*
 * One shared instance exposes fixed English texts as instance properties, so markup can bind to
 * them through Instance; each getter returns a constant.
 */
namespace ZendeTia
{
    /// <summary>
    /// The texts of the main screen's questions, prompts and file filters.
    /// </summary>
    public class LocalizationResources
    {
        private static readonly LocalizationResources instance = new LocalizationResources();

        public static LocalizationResources Instance { get { return instance; } }

        /// <summary>
        /// {0} is a format placeholder for the card count: formatting it with 3 gives "Do you want
        /// to delete 3 card(s)?".
        /// </summary>
        public string DeleteCardsQuestion { get { return "Do you want to delete {0} card(s)?"; } }
        public string DeletePopupTitle { get { return "Delete cards"; } }
        public string Confirm { get { return "Confirm"; } }
        /// <summary>
        /// File dialog filter format: the shown description, a bar, then the semicolon-separated
        /// patterns that are applied.
        /// </summary>
        public string ImageFileFilter { get { return "Images (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg"; } }
        public string ImageUrlPromptTitle { get { return "Insert image from URL"; } }
        public string ImageUrlPromptDescription { get { return "Enter the address of the image:"; } }
        public string AudioVideoFileFilter { get { return "Audio and video (*.mp3;*.wma;*.wmv;*.mp4)|*.mp3;*.wma;*.wmv;*.mp4"; } }
        public string AudioVideoUrlPromptTitle { get { return "Insert media from URL"; } }
        public string AudioVideoUrlPromptDescription { get { return "Enter the address of the audio or video:"; } }
    }
}
