/*
 * Lets the user pick one voice from those checked in the main window's language menus, preview it
 * with a sample sentence on a worker thread, and store its rate and language code in the shared
 * settings. The constructor fills the list from either the Amazon Polly menu or the Windows voice
 * menu, and awsSelected, set by that choice, decides how the selection handler, playback and Apply
 * cast and look up each list item. Selecting an item loads its stored rate into the slider and
 * fills the test text. The play buttons hand that text to AwsPolly or MS_Synthezer, and Apply
 * writes the slider value back into managerUI.settings.
 */
using Amazon.Polly.Model;
using GlobalTypes.TTS;
using System;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace OCM_Manager.Adjust
{
    /// <summary>
    /// Interaction logic for AWS_Voices_Adjustment.xaml
    /// </summary>
    public partial class AWS_Voices_Adjustment : Window
    {
        /// <summary>
        /// Main window that the dialog reads its checkboxes, language menus and settings from;
        /// Apply writes into managerUI.settings directly.
        /// </summary>
        ManagerUI managerUI;
        /// <summary>
        /// Fixed by PopulateVoices: true when the list holds Polly Voice items and false when it
        /// holds InstalledVoice items. The selection handler and Apply use it to choose the cast
        /// and the settings dictionary.
        /// </summary>
        private bool awsSelected { get; set; }
        /// <summary>
        /// Set by whichever play button was pressed, just before AnyBtnPlayClick runs, and passed
        /// on to the synthesizer.
        /// </summary>
        private bool SaveToFile { get; set; }

        /// <summary>
        /// managerUI must be assigned before PopulateVoices, which reads its checkboxes and menus
        /// right after InitializeComponent has created the list and sliders.
        /// </summary>
        public AWS_Voices_Adjustment(ManagerUI managerUI)
        {
            this.managerUI = managerUI;
            InitializeComponent();
            PopulateVoices();
        }
        private void PopulateVoices()
        {
            // In the Polly branch, the list items are the Tag objects of the checked menu entries,
            // shown through their LanguageName property, and both sliders are disabled.
            if (Convert.ToBoolean (managerUI.chbxAws.IsChecked))
            {
                awsSelected = true;
                lbxSelectedVoices.Items.Clear();
                lbxSelectedVoices.DisplayMemberPath = "LanguageName";
                if (managerUI.btnLanguages.ContextMenu != null)
                {
                    foreach (MenuItem item in managerUI.btnLanguages.ContextMenu.Items)
                    {
                        if (Convert.ToBoolean(item.IsChecked))
                        {
                            lbxSelectedVoices.Items.Add(item.Tag);
                        }
                    }
                }
                sldrRate.IsEnabled = false;
                sldrPitch.IsEnabled = false;
            }

            // This runs after the Polly branch, so if both checkboxes are checked the Windows
            // voices replace the Polly list and awsSelected ends up false. Only pitch is disabled
            // here, so the rate stays adjustable.
            if ( Convert.ToBoolean(managerUI.chbxWin.IsChecked))
            {
                awsSelected = false;
                lbxSelectedVoices.Items.Clear();
                // The nested path shows each InstalledVoice through VoiceInfo.Description.
                lbxSelectedVoices.DisplayMemberPath = "VoiceInfo.Description";
                if (managerUI.btnWinLanguages.ContextMenu != null)
                {
                    foreach (System.Windows.Controls.MenuItem item in managerUI.btnWinLanguages.ContextMenu.Items)
                    {
                        if (Convert.ToBoolean(item.IsChecked))
                        {
                            lbxSelectedVoices.Items.Add(item.Tag);
                        }
                    }
                }
                sldrPitch.IsEnabled = false;
            }
        }
        /// <summary>
        /// A new AwsPolly is built from the current settings for every play. Nothing is played when
        /// the test text is empty.
        /// </summary>
        private void PlayVoice (Voice voice)
        {
            AwsPolly awsPolly = new AwsPolly(managerUI.settings);
            if (!string.IsNullOrEmpty(txblTestText.Text))
            {
                // The text is copied on the UI thread because the worker thread cannot read the
                // TextBlock. IsBackground false keeps the process alive until playback returns,
                // even if the window closes.
                var textCopy = txblTestText.Text;
                Thread thread1 = new Thread(() => { awsPolly.PlayTextWithVoice(textCopy, voice, SaveToFile); });
                thread1.IsBackground = false;
                thread1.Start();
            }
        }
        private void PlayWinVoice(System.Speech.Synthesis.InstalledVoice voice)
        {
            if (!string.IsNullOrEmpty(txblTestText.Text))
            {
                var textCopy = txblTestText.Text;
                // The slider value is rounded on the UI thread before the thread starts; Convert
                // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                int rate = Convert.ToInt16(sldrRate.Value);
                Thread thread1 = new Thread(() => { MS_Synthezer ms_Synthezer = new MS_Synthezer(managerUI.settings); ms_Synthezer.PlayTextWithVoice(textCopy, voice, rate, SaveToFile, ""); });
                thread1.IsBackground = false;
                thread1.Start();
            }
        }
        
        /// <summary>
        /// Puts a sample sentence in the preview box for whichever argument is non-null, by
        /// matching a language word in its display name. Later checks overwrite earlier ones. With
        /// no match the box is emptied, which makes the play buttons do nothing.
        /// </summary>
        private void PlaceTestText (Voice voice, System.Speech.Synthesis.InstalledVoice ivoice)
        {
            string result = string.Empty;
            if (voice != null)
            {
                if (voice.LanguageName.Contains("Russian")) { result = "Сейчас вы настраиваете русский голос"; }
                if (voice.LanguageName.Contains("English")) { result = "Now you are adjusting English voice"; }
                if (voice.LanguageName.Contains("Romanian")) { result = "Acuma, ajustați vocea în limba romană"; }
                if (voice.LanguageName.Contains("Dutch")) { result = "U past de Nederlandse stem nu aan"; }
            }
            if (ivoice != null)
            {
                if (ivoice.VoiceInfo.Description.Contains("Russian")) { result = "Сейчас вы настраиваете русский голос"; }
                if (ivoice.VoiceInfo.Description.Contains("English")) { result = "Now you are adjusting English voice"; }
                if (ivoice.VoiceInfo.Description.Contains("Romanian")) { result = "Acum va ajustați limba romană"; }
                if (ivoice.VoiceInfo.Description.Contains("Dutch")) { result = "U past de Nederlandse stem nu aan"; }
            }
            txblTestText.Text = result;
        }

        private void btnPlaySave_Click(object sender, RoutedEventArgs e)
        {
            SaveToFile = true;
            AnyBtnPlayClick();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            SaveToFile = false;
            AnyBtnPlayClick();
        }
        /// <summary>
        /// Plays whichever of the two selected-voice fields is set; each call of the selection
        /// handler sets only the one that matches awsSelected.
        /// </summary>
        private void AnyBtnPlayClick()
        {
            if (selectedAwsVoice != null)
            {
                PlayVoice(selectedAwsVoice);
            }
            if (selectedWinVoice != null)
            {
                PlayWinVoice(selectedWinVoice);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Stores the slider value as an integer rate, plus the language code, in the settings
        /// entry keyed by the selected voice's Id, so an entry for that Id is expected to exist.
        /// The window stays open after applying.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (awsSelected)
            {
                if (selectedAwsVoice != null)
                {
                    managerUI.settings.AwsLangVoice[selectedAwsVoice.Id].Rate = Convert.ToInt32(sldrRate.Value);
                    managerUI.settings.AwsLangVoice[selectedAwsVoice.Id].LanguageCode = selectedAwsVoice.LanguageCode.Value;
                }
            }
            else
            {
                if (selectedWinVoice != null)
                {
                    managerUI.settings.WinLangVoice[selectedWinVoice.VoiceInfo.Id].Rate = Convert.ToInt32(sldrRate.Value);
                    // Windows voices store the culture's two-letter code, for example "en" for an
                    // en-US voice.
                    managerUI.settings.WinLangVoice[selectedWinVoice.VoiceInfo.Id].LanguageCode = selectedWinVoice.VoiceInfo.Culture.TwoLetterISOLanguageName;
                }
            }
        }

        private Voice selectedAwsVoice;
        private System.Speech.Synthesis.InstalledVoice selectedWinVoice;
        /// <summary>
        /// Casts the selected item according to awsSelected, loads its stored rate into the slider,
        /// shows its name and fills the test text. Because the slider is loaded here, pressing
        /// Apply without moving it writes the same rate back.
        /// </summary>
        private void lbxSelectedVoices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (awsSelected)
            {
                // SelectedItem is null after the list is cleared or emptied, so the handler returns
                // before the Id lookup.
                selectedAwsVoice = (Voice)((ListBox)sender).SelectedItem;
                if (selectedAwsVoice == null) return;
                sldrRate.Value = Convert.ToDouble(managerUI.settings.AwsLangVoice[selectedAwsVoice.Id].Rate);
                lblSelectedVoiceValue.Content = ((Voice)((ListBox)sender).SelectedItem).LanguageName + " " + ((Voice)((ListBox) sender).SelectedItem).Name;
                PlaceTestText(selectedAwsVoice, null);
            }
            else
            {
                selectedWinVoice = (InstalledVoice)((ListBox)sender).SelectedItem;
                if (selectedWinVoice == null) return;
                sldrRate.Value = Convert.ToDouble(managerUI.settings.WinLangVoice[selectedWinVoice.VoiceInfo.Id].Rate);
                lblSelectedVoiceValue.Content = ((InstalledVoice)((ListBox)sender).SelectedItem).VoiceInfo.Description;
                PlaceTestText(null, selectedWinVoice);
            }

        }

       
    }
}
