/*
 * Switches the application's UI language by loading a matching localized resource dictionary into
 * the merged resources and raising EvtLanguageChanged. The constructor sets the working directory,
 * registers en-US, ru-RU and ro-RO as the available cultures, and loads settings.xml, writing a
 * default file when loading returns null. At startup the MonitorUI window gets the same culture
 * list and settings. Its language-change event is fed back into the language setter, so a choice
 * made in that window reloads the resources here.
 */
using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using LaNet.Utilits;
using System.Threading;

namespace PrivoLor
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        // **********************************
        // ********EVENTS AND PROPERTY *********
        //***********************************
        public static event EventHandler EvtLanguageChanged;
        
        /// <summary>
        /// Reading returns the current thread's UI culture. Setting it loads the lang and baselang
        /// dictionaries for the culture, fills missing keys from baselang, swaps the result into
        /// the merged resources and raises the event with the new culture.
        /// </summary>
        public static System.Globalization.CultureInfo language
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                // The == operator compares CultureInfo references, so a different instance of the
                // current culture still reloads the dictionaries.
                if (value == System.Threading.Thread.CurrentThread.CurrentUICulture) return;

                System.Threading.Thread.CurrentThread.CurrentUICulture = value;

                var dict = new ResourceDictionary();
                var basedict = new ResourceDictionary();
                // Only ru-RU and ro-RO get culture-specific files. Any other name, en-US included,
                // falls back to Resources/lang.xaml and Resources/baselang.xaml.
                switch (value.Name) //loadk merged resource dictionary
                {
                    case "ru-RU":
                        dict.Source = new Uri(string.Format("Resources/lang.{0}.xaml", value.Name), UriKind.Relative);
                        basedict.Source = new Uri(string.Format("Resources/baselang.{0}.xaml", value.Name), UriKind.Relative);
                        break;
                    case "ro-RO":
                        dict.Source = new Uri(string.Format("Resources/lang.{0}.xaml", value.Name), UriKind.Relative);
                        basedict.Source = new Uri(string.Format("Resources/baselang.{0}.xaml", value.Name), UriKind.Relative);
                        break;
                    default:
                        dict.Source = new Uri("Resources/lang.xaml", UriKind.Relative);
                        basedict.Source = new Uri("Resources/baselang.xaml", UriKind.Relative); 
                        break;
                }

                ConcatDictionaries(dict, basedict);

                // All three language files start with Resources/lang., so this finds the
                // dictionary loaded by a previous switch. Baselang is never merged on its own,
                // because its keys were copied into dict.
                var oldDict = App.Current.Resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.StartsWith("Resources/lang.")).FirstOrDefault();
                if (oldDict != null)
                {
                    // Reinserting at the old index keeps the dictionary's position, so its
                    // precedence over other merged dictionaries with the same keys does not
                    // change.
                    int ind = App.Current.Resources.MergedDictionaries.IndexOf(oldDict);
                    App.Current.Resources.MergedDictionaries.Remove(oldDict);
                    App.Current.Resources.MergedDictionaries.Insert(ind, dict);
                }
                else
                {
                    App.Current.Resources.MergedDictionaries.Add(dict);
                }
                // Stored statically so code can read the last language change after the event was
                // raised.
                langEventArg = new ExtendedEventArgs(value);
                // Raise event
                EvtLanguageChanged?.Invoke(Application.Current, langEventArg);
            }
        }

        public static ExtendedEventArgs langEventArg;


        public static List<System.Globalization.CultureInfo> m_Languages = new List<CultureInfo>();
        public static List<System.Globalization.CultureInfo> Languages
        {
            get
            {
                return m_Languages;
            }
        }
        public Settings settings;



        //********ACTIONS AFTER MONITOR LOADED ************
        //************************************************        
        MonitorUI monitorUi;
        
        //event window loaded to deliver to view

        public static event ViewUI_Loaded ViewUI_LoadedEvent;

        //*****************CONSTRUCTOR*********************
        public App()
        {
            // Relative paths such as settings.xml and the TempWav folder then resolve against the
            // executable's directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            m_Languages.Clear();
            m_Languages.Add(new CultureInfo("en-US"));
            m_Languages.Add(new CultureInfo("ru-RU"));
            m_Languages.Add(new CultureInfo("ro-RO"));

            settings = (Settings)ObjectToXmlSerialization.DeserializeObjSettings(@"settings.xml", typeof(Settings));

            if (settings == null)
            {
                settings = new Settings();
                ObjectToXmlSerialization.SerializeObjSettings(@"settings.xml", settings);
            }                        
        }              

        //****************METHODS
        private static void ConcatDictionaries(ResourceDictionary dict, ResourceDictionary basedict)
        {
            // Add base resource dictionaty to language resource dictionary,
            // but not adding the same keys
            if (basedict.Count > 0)
            {
                // Keys already in the language dictionary win, and the Contains check keeps Add
                // from throwing on a duplicate key.
                foreach (var d in basedict.Keys)
                {
                    if (!dict.Contains(d))
                    {
                        dict.Add(d, basedict[d]);
                    }
                }
            }
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            monitorUi = new MonitorUI(m_Languages, settings);
            monitorUi.LanguageChangedEvent += callView_LanguageChangedEvent;
            monitorUi.EventWindowCompletelyLoaded += monitorUi_EventWindowCompletelyLoaded;
            monitorUi.Show();
        }          

        void callView_LanguageChangedEvent(CultureInfo language)
        {
            App.language = language;
        }

        void monitorUi_EventWindowCompletelyLoaded()
        {
            
        }     

    }
}
