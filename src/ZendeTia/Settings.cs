/*
 * Holds the user's settings in a singleton that is created and loaded on first access. Every
 * property setter raises PropertyChanged, even when the value is unchanged. Reload and Reset both
 * go through Load, which reads each key from the given store, or uses a built-in default when the
 * store is null or the key is absent. Save writes all six values and then persists the store. The
 * two backgrounds are stored as text of two colours and rebuilt as two-stop linear gradients.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media;

namespace ZendeTia
{
    /// <summary>
    /// The user's settings, kept in the application settings of isolated storage.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        private static Settings instance;
        private int advanceDelay;
        private bool playMode;
        private bool autoPrompt;
        private bool checkLinkedImages;
        private Brush cardFrontBackground;
        private Brush cardBackBackground;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                    // Loading right after construction means callers never see the fields at their
                    // zero defaults.
                    instance.Reload();
                }
                return instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Seconds before a played card advances.
        /// </summary>
        public int AdvanceDelay
        {
            get { return advanceDelay; }
            set { advanceDelay = value; NotifyPropertyChanged("AdvanceDelay"); }
        }

        /// <summary>
        /// True for the normal play mode, false for spaced repetition.
        /// </summary>
        public bool PlayMode
        {
            get { return playMode; }
            set { playMode = value; NotifyPropertyChanged("PlayMode"); }
        }

        public bool AutoPrompt
        {
            get { return autoPrompt; }
            set { autoPrompt = value; NotifyPropertyChanged("AutoPrompt"); }
        }

        public bool CheckLinkedImages
        {
            get { return checkLinkedImages; }
            set { checkLinkedImages = value; NotifyPropertyChanged("CheckLinkedImages"); }
        }

        public Brush CardFrontBackground
        {
            get { return cardFrontBackground; }
            set { cardFrontBackground = value; NotifyPropertyChanged("CardFrontBackground"); }
        }

        public Brush CardBackBackground
        {
            get { return cardBackBackground; }
            set { cardBackBackground = value; NotifyPropertyChanged("CardBackBackground"); }
        }

        public void Save()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            settings["AdvanceDelay"] = AdvanceDelay;
            settings["PlayMode"] = PlayMode;
            settings["AutoPrompt"] = AutoPrompt;
            settings["CheckLinkedImages"] = CheckLinkedImages;
            // GradientText casts to LinearGradientBrush, so a background of another brush type
            // makes Save throw before anything is persisted.
            settings["CardFrontBackground"] = GradientText(CardFrontBackground);
            settings["CardBackBackground"] = GradientText(CardBackBackground);
            settings.Save();
        }

        /// <summary>
        /// Reads the saved settings again, dropping unsaved changes.
        /// </summary>
        public void Reload()
        {
            Load(IsolatedStorageSettings.ApplicationSettings);
        }

        /// <summary>
        /// Restores the default settings (kept once saved).
        /// </summary>
        public void Reset()
        {
            // Passing no store makes every Read return its default; the saved values stay as they
            // were until Save.
            Load(null);
        }

        private void Load(IsolatedStorageSettings settings)
        {
            AdvanceDelay = Read(settings, "AdvanceDelay", 5);
            PlayMode = Read(settings, "PlayMode", true);
            AutoPrompt = Read(settings, "AutoPrompt", false);
            CheckLinkedImages = Read(settings, "CheckLinkedImages", true);
            CardFrontBackground = Gradient(Read(settings, "CardFrontBackground", "#FFFFFFFF #FFE0E0E0"));
            CardBackBackground = Gradient(Read(settings, "CardBackBackground", "#FFFFFFE0 #FFF0E68C"));
        }

        private static T Read<T>(IsolatedStorageSettings settings, string key, T defaultValue)
        {
            T value;
            // A null store is the Reset case and yields the default.
            return settings != null && settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        // a two-stop gradient is kept as the two colours, "#AARRGGBB #AARRGGBB"
        private static string GradientText(Brush brush)
        {
            var gradient = (LinearGradientBrush)brush;
            // Color.ToString gives "#AARRGGBB", so white becomes "#FFFFFFFF"; only the first two
            // stops are kept.
            return gradient.GradientStops[0].Color + " " + gradient.GradientStops[1].Color;
        }

        private static Brush Gradient(string text)
        {
            // Each colour loses its "#" and is parsed as a 32-bit hex number. The input must have
            // exactly one space between two colours, or parsing or colors[1] throws.
            var colors = text.Split(' ').Select(c => Convert.ToUInt32(c.Substring(1), 16)).ToList();
            var brush = new LinearGradientBrush();
            for (int i = 0; i < 2; i++)
            {
                brush.GradientStops.Add(new GradientStop
                {
                    Color = Color.FromArgb((byte)(colors[i] >> 24), (byte)(colors[i] >> 16), (byte)(colors[i] >> 8), (byte)colors[i]),
                    Offset = i
                });
            }
            return brush;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
