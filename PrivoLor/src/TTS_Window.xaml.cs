/*
 * Lets the user pick a text-to-speech voice from AWS Polly or from the installed Windows voices,
 * play sample text with it and apply the result. On load the window reads AWS keys from
 * rootKey.csv into its own settings object. It then collects voices from both sources through
 * callbacks marshalled onto the UI thread. Radio buttons fill the list box from one source, a
 * selection stores the voice and fills in sample text, and the play buttons synthesize on a
 * separate thread and record success in isPlayed. Apply closes with applied set to true only after
 * a successful play and only when TempWav\TTS\temp.wav exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AWSSKD = Amazon;
using AWSP = Amazon.Polly;
using GlTTS = GlobalTypes.TTS;
using GlCfg = GlobalTypes.Configurations.AppSettings;
using System.IO;
using System.Text;
using System.Speech.Synthesis;

namespace PrivoLor
{
    /// <summary>
    /// Wraps a Polly voice so the list box can show "LanguageName - Id" through DisplayMemberPath;
    /// Description throws if Voice is null.
    /// </summary>
    public class DescriptedAwsVoice
    {
        public AWSP.Model.Voice Voice { get; set; }
        public string Description { get { return Voice.LanguageName + " - " + Voice.Id; } }
    }
    /// <summary>
    /// Логика взаимодействия для TTS_Window.xaml
    /// </summary>
    public partial class TTS_Window : Window
    {
        #region Properties
        /// <summary>
        /// Window-local settings: GetRootKeys fills Akey and Skey here, and every AWS and Windows
        /// synthesis object is built from this instance.
        /// </summary>
        GlCfg.Settings settings =new GlCfg.Settings();

        List<AWSP.Model.Voice> voices;
        List<DescriptedAwsVoice> descriptedVoices;
        List<InstalledVoice> wVoices;
        /// <summary>
        /// Tells the selection handler which item type the list box holds; it must match what
        /// PopulateVoices loaded, or the casts there fail.
        /// </summary>
        bool awsSelected { get; set; }

        AWSP.Model.Voice selectedAwsVoice = null;
        InstalledVoice selectedWinVoice = null;

        bool SaveToFile { get; set; }
        /// <summary>
        /// Written by the playback threads and read by Apply: it is true only if the last playback
        /// call returned without an exception.
        /// </summary>
        bool isPlayed { get; set; }
        string tempFileName;
        public bool applied { get; set; }

        #endregion
        #region Construct
        public TTS_Window(Window parentWindow)
        {
            InitializeComponent();

            if (parentWindow != null)
            {
                // Centers the window on its parent and keeps the top edge on screen. A parent at
                // Top 100 with Height 400 and a window 700 high gives 100 + 200 - 350 = -50, which
                // becomes 15. Left is not clamped.
                this.Top = parentWindow.Top + parentWindow.Height / 2 - this.Height / 2;
                if (this.Top <= 0)
                {
                    this.Top = 15;
                }
                this.Left = parentWindow.Left + parentWindow.Width / 2 - this.Width / 2;
            }
        }
        #endregion
        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(@"TempWav\TTS")) Directory.CreateDirectory( @"TempWav\TTS");
            // A missing key file only shows a message. GetVoices still runs, skips AWS because the
            // keys stay empty, and loads the Windows voices.
            if (!GetRootKeys())
            {
                this.txblTestText.Text = "Amason service keys not found!";
            }
            GetVoices();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
        #endregion
        #region TTS
        private void PopulateVoices(bool awsWin)
        {
            // The handler is detached while the items are cleared and refilled: clearing can drop
            // the current selection, and the handler would then cast a null SelectedItem and
            // dereference it.
            this.lbxSelectedVoices.SelectionChanged -= lbxSelectedVoices_SelectionChanged;            
            // AWS
            if (awsWin)
            {
                awsSelected = true;
                this.lbxSelectedVoices.Items.Clear();
                this.lbxSelectedVoices.DisplayMemberPath = "Description";

                if (descriptedVoices != null)
                {
                    foreach (var item in descriptedVoices)
                    {
                        this.lbxSelectedVoices.Items.Add(item);
                    }
                    // Скорость не предусмотрена
                    this.sldrRate.IsEnabled = false;
                    this.sldrPitch.IsEnabled = false;
                }

            }

            // MS
            if (!awsWin)
            {
                awsSelected = false;
                this.lbxSelectedVoices.Items.Clear();
                this.lbxSelectedVoices.DisplayMemberPath = "VoiceInfo.Description";
               
                if (wVoices != null)
                {
                    foreach (var item in wVoices)
                    {
                        this.lbxSelectedVoices.Items.Add(item);
                    }
                    // Тон не предусмотрен
                    this.sldrRate.IsEnabled = true;
                    // Windows voices take a rate from the slider but no pitch; the sliders only
                    // change when the voice list exists.
                    this.sldrPitch.IsEnabled = false;
                }                                
            }
            this.lbxSelectedVoices.SelectionChanged += lbxSelectedVoices_SelectionChanged;          
        }
        
        private void PlayVoice(AWSP.Model.Voice voice)
        {
            var awsPolly = new GlTTS.AwsPolly(settings);

            if (!string.IsNullOrEmpty(this.txblTestText.Text))
            {
                // The text is copied on the UI thread because the WPF TextBlock cannot be read
                // from the playback thread.
                var textCopy = this.txblTestText.Text;
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        awsPolly.PcmPlayTextWithVoice(textCopy, voice, this.SaveToFile, tempFileName);
                        // Any exception is swallowed and recorded only as isPlayed false, so a
                        // failure surfaces later as the Apply prompt to play first.
                        isPlayed = true;
                    }
                    catch
                    {
                        isPlayed = false;
                    }
                });
                // A foreground thread keeps the process running until playback finishes, even if
                // the window or the application closes first.
                thread.IsBackground = false;
                thread.Start();
            }
            else
            {
                this.txblTestText.Text = "Enter text first.";
            }
        }
        private void PlayWinVoice(InstalledVoice voice)
        {
            if (!string.IsNullOrEmpty(this.txblTestText.Text))
            {
                var textCopy = this.txblTestText.Text;
                // Read on the UI thread before the thread starts; Convert.ToInt16 rounds the
                // slider value with halves to even, so 2.5 becomes 2.
                int rate = Convert.ToInt16( this.sldrRate.Value);                
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        var synth = new GlTTS.MS_Synthezer(settings);
                        synth.PlayTextWithVoice(textCopy, voice, rate, this.SaveToFile, this.tempFileName);
                        isPlayed = true;
                    }
                    catch
                    {
                        isPlayed = false;
                    }
                });
                thread.IsBackground = false;
                thread.Start();
            }
            else
            {
                this.txblTestText.Text = "Enter text first.";
            }
        }

        private void PlaceTestText(AWSP.Model.Voice voice, InstalledVoice ivoice)
        {
            string s = string.Empty;
            if (voice != null)
            {
                // The checks run in order and each match overwrites s, so the last matching
                // language wins. With no match the text stays empty, and a later play only reports
                // "Enter text first."
                if (voice.LanguageName.Contains("Russian")) s = "Сейчас вы настраиваете русский голос";
                if (voice.LanguageName.Contains("English")) s = "Now you are adjusting English voice";
                if (voice.LanguageName.Contains("Romanian")) s = "Acuma, ajustați vocea în limba romană";
                if (voice.LanguageName.Contains("Dutch")) s = "U past de Nederlandse stem nu aan";
            }
            if (ivoice != null)
            {
                // When both voices are passed, a match here replaces the phrase chosen for the
                // Polly voice.
                if (ivoice.VoiceInfo.Description.Contains("Russian")) s = "Сейчас вы настраиваете русский голос";
                if (ivoice.VoiceInfo.Description.Contains("English")) s = "Now you are adjusting English voice";
                if (ivoice.VoiceInfo.Description.Contains("Romanian")) s = "Acum va ajustați limba romană";
                if (ivoice.VoiceInfo.Description.Contains("Dutch")) s = "U past de Nederlandse stem nu aan";
            }

            this.txblTestText.Text = s;
        }
        #endregion
        #region Click
        private void btnPlaySave_Click(object sender, RoutedEventArgs e)
        {
            this.SaveToFile = true;
            // Both play buttons turn SaveToFile on; this one passes an empty file name, while
            // btnPlay passes the temp.wav path that Apply checks for.
            this.tempFileName = string.Empty;
            this.AnyBtnPlayClick();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            this.SaveToFile = true;
            this.tempFileName = @"TempWav\TTS\temp.wav";
            this.AnyBtnPlayClick();
        }

        private void AnyBtnPlayClick()
        {
            // The Polly voice is preferred; the radio handlers clear the other source's voice, so
            // normally only one is set.
            if (selectedAwsVoice != null)
            {
                this.PlayVoice(selectedAwsVoice);
            }
            else if (selectedWinVoice != null)
            {
                this.PlayWinVoice(selectedWinVoice);
            }
            else this.txblTestText.Text = "No one voice selected.";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.applied = false;
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (isPlayed)
            {
                // The same fixed path is checked whichever button played, so a temp.wav left by an
                // earlier play also satisfies this check.
                if (File.Exists(@"TempWav\TTS\temp.wav"))
                {
                    this.applied = true;
                    this.Close();
                }
                else
                {
                    // The message text comes from application resources, so it follows the
                    // dictionary loaded by App.language; FindResource throws if the key is
                    // missing.
                    MessageBox.Show( App.Current.FindResource("ttsFileNotFound").ToString());
                }

            }
            else
            {
                MessageBox.Show(App.Current.FindResource("ttsPleasePlay").ToString());
            }            
        }
        #endregion
        #region Events

        private void lbxSelectedVoices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (awsSelected)
            {
                selectedAwsVoice = ((DescriptedAwsVoice)((ListBox)sender).SelectedItem).Voice;
                this.lblSelectedVoiceValue.Content = ((DescriptedAwsVoice)((ListBox)sender).SelectedItem).Description;
                this.PlaceTestText(this.selectedAwsVoice, null);
            }
            else
            {
                selectedWinVoice = (InstalledVoice)((ListBox)sender).SelectedItem;
                this.lblSelectedVoiceValue.Content = ((InstalledVoice)((ListBox)sender).SelectedItem).VoiceInfo.Description;
                this.PlaceTestText(null, this.selectedWinVoice);
            }            
        }

        private void rButtonAWS_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the other source's voice makes the play buttons use this source. A voice
            // chosen earlier from this source stays in its field until a new list item is
            // selected.
            this.selectedWinVoice = null;
            this.PopulateVoices(true);
        }

        private void rButtonWin_Click(object sender, RoutedEventArgs e)
        {
            this.selectedAwsVoice = null;
            this.PopulateVoices(false);
        }
        #endregion
        #region Private

        private void GetVoices()
        {
            // The wait cursor is cleared as soon as both populate calls return.
            Mouse.OverrideCursor = Cursors.Wait;

            if (!string.IsNullOrEmpty(settings.Akey) && !string.IsNullOrEmpty(settings.Skey))
            {
                var awsVoices = new GlTTS.AwsVoices(settings);
                this.voices = new List<AWSP.Model.Voice>();
                this.descriptedVoices = new List<DescriptedAwsVoice>();
                // The handler is attached before PopulateVoices runs, so a result raised during
                // that call is not missed.
                awsVoices.EventVoicesReceived +=
                    (avoices) =>
                    {
                        // Dispatcher.Invoke runs the list updates on the UI thread; a null list
                        // means the request failed, and a message is shown instead.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (avoices != null)
                            {
                                foreach (var voice in avoices)
                                {
                                    this.voices.Add(voice);
                                    // The voices and descriptedVoices lists grow in step, and the
                                    // list box shows them only after a radio button calls
                                    // PopulateVoices.
                                    this.descriptedVoices.Add(new DescriptedAwsVoice() { Voice = voice });
                                }
                            }
                            else
                            {
                                this.txblTestText.Text = "Couldn't connect to AWS! Check credentials and restart application.";
                            }
                        });
                    };
                awsVoices.PopulateVoices(settings.Akey, settings.Skey, AWSSKD.RegionEndpoint.EUWest1);
            }
            
            var msVoices = new GlTTS.WinVoices(settings);
            wVoices = new List<InstalledVoice>();
            msVoices.EventVoicesReceived += 
                (installedVoices) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (installedVoices != null)
                        {
                            foreach (var voice in installedVoices)
                            {
                                this.wVoices.Add(voice);
                            }
                        }
                        else
                        {
                            this.txblTestText.Text = "Couldn't get MS Installed Voices!";
                        }
                    });
                };
            msVoices.PopulateVoces();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reads rootKey.csv as UTF-8 lines and strips the AWSAccessKeyId= or AWSSecretKey= prefix
        /// into Akey or Skey, so the line AWSSecretKey=X stores X. A later line of the same kind
        /// overwrites an earlier one. Returns true whenever the file exists, even when it has no
        /// key lines.
        /// </summary>
        private bool GetRootKeys()
        {
            // rootKey
            if (File.Exists("rootKey.csv"))
            {
                List<string> lines = new List<string>();
                using (StreamReader streader = new StreamReader("rootKey.csv", Encoding.UTF8))
                {
                    while (!streader.EndOfStream)
                    {
                        lines.Add(streader.ReadLine());
                    }
                }

                foreach (var line in lines)
                {
                    if (line.StartsWith("AWSAccessKeyId="))
                        settings.Akey = line.Replace("AWSAccessKeyId=", "");
                    if (line.StartsWith("AWSSecretKey="))
                        settings.Skey = line.Replace("AWSSecretKey=", "");
                }

                return true;
            }
            else
                return false;
        }
        #endregion
    }
}
