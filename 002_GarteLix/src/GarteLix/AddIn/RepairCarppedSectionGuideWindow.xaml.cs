/*
 * Modal guide window, owned by Word, that plays a video from the Video folder next to the add-in
 * DLL as soon as it loads. Clicking the video toggles between pause and play. The paused field
 * records what the last click did, and the opened and ended events reset it to false.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GarteLix.Addin
{
    /// <summary>
    /// Interaction logic for RepairCarppedSectionGuideWindow.xaml
    /// </summary>
    public partial class RepairCarppedSectionGuideWindow : Window
    {
        /// <summary>
        /// Tracks the pause state from clicks alone. The player itself is never asked for its
        /// state.
        /// </summary>
        private bool paused;

        public RepairCarppedSectionGuideWindow()
        {
            InitializeComponent();
            this.SetOwner(WordAddinBase.Instance.Application);
            this.Loaded += RepairCarppedSectionGuideWindow_Loaded;
        }

        void RepairCarppedSectionGuideWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var dir = DllPathHelper.GetDllLocation();
            // The path is built from the DLL's location, not from the working directory.
            dir = System.IO.Path.Combine(dir, "Video/gartelix_repair_carpped_section.mp4");
            if(System.IO.File.Exists(dir))
            {
                MediaPlayer.Source = new Uri(dir);
                MediaPlayer.Play();
            }
            else
            {
                // If the file is missing, the window stays open with no media source set.
                MessageBoxHelper.Show("找不到视频文件！");
            }
        }

        private void MediaPlayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each left click flips the state: play if the last click paused, otherwise pause.
            if(paused)
            {
                MediaPlayer.Play();
                paused = false;
            }
            else
            {
                MediaPlayer.Pause();
                paused = true;
            }
        }

        private void MediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // After playback ends, the flag is false, so the next click takes the Pause branch.
            paused = false;
        }

        private void MediaPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            paused = false;
        }
    }
}
