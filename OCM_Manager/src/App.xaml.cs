


/*
 * Sets up the WPF application and switches its UI language at run time. The constructor shuts down
 * when another process with the same name is running. It then sets the working directory, fills
 * the list of supported cultures, and loads the settings from settings.xml, using defaults if
 * nothing loads. It writes those settings back to the same file. At startup a ManagerUI is built
 * from the languages and settings, and its language-change event is routed into the static
 * language setter. The setter changes the thread cultures, swaps the language resource dictionary
 * in the application resources and then raises EvtLanguageChanged.
 */
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations;

using ObjectToXmlSerialization = GlobalTypes.Configurations.XmlObjectSerialization;
using LaNet.Utilits;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Globalization;

namespace OCM_Manager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static event EventHandler EvtLanguageChanged;
        public static event ViewUI_Loaded ViewUI_LoadedEvent;
        public static List<CultureInfo> m_Languages = new List<CultureInfo>();
        private ManagerUI managerUI;

        public Settings settings;
        public static ExtendedEventArgs langEventArg;

        public static CultureInfo language
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                // The early return skips the dictionary swap and the event when the same culture
                // object is already current.
                if (value == System.Threading.Thread.CurrentThread.CurrentUICulture) return;

                System.Threading.Thread.CurrentThread.CurrentCulture = value;
                System.Threading.Thread.CurrentThread.CurrentUICulture = value;

                ResourceDictionary dict = new ResourceDictionary();
                ResourceDictionary basedict = new ResourceDictionary();
                // Only "ru-RU" and "ro-RO" get suffixed files, such as Resources/lang.ru-RU.xaml;
                // any other name, including "en-US", falls back to Resources/lang.xaml and
                // Resources/baselang.xaml.
                switch (value.Name)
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

                // Only the merged dict is inserted into application resources, so base entries
                // must be copied in first to fill keys the language file lacks.
                ConcatDictionaries(dict, basedict);

                // The prefix "Resources/lang." matches the suffixed files and also
                // "Resources/lang.xaml", so whatever language was loaded before is found here.
                ResourceDictionary oldDict = (from d in Application.Current.Resources.MergedDictionaries
                                              where d.Source != null && d.Source.OriginalString.StartsWith("Resources/lang.")
                                              select d).FirstOrDefault();
                if (oldDict != null)
                {
                    // The new dictionary goes in at the old one's index because later merged
                    // dictionaries win key lookups, and keeping the position keeps that
                    // precedence.
                    int ind = Application.Current.Resources.MergedDictionaries.IndexOf(oldDict);
                    Application.Current.Resources.MergedDictionaries.Remove(oldDict);
                    Application.Current.Resources.MergedDictionaries.Insert(ind, dict);
                }
                else
                {
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }

                // The last change is kept in a static field, so code that subscribes later can
                // still read the current culture.
                langEventArg = new ExtendedEventArgs(value);

                EvtLanguageChanged?.Invoke(Application.Current, langEventArg);
            }
        }
        public static List<CultureInfo> Languages
        {
            get
            {
                return App.m_Languages;
            }
        }
        public App() : base()
        {
            if (CheckInstanseRunning())
            {
                Application.Current.Shutdown();
            }

            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // This .NET switch keeps the current culture from flowing into asynchronous
            // operations.
            AppContext.SetSwitch("Switch.System.Globalization.NoAsyncCurrentCulture", true);
            m_Languages.Clear();
            m_Languages.Add(new CultureInfo("en-US"));
            m_Languages.Add(new CultureInfo("ru-RU"));
            m_Languages.Add(new CultureInfo("ro-RO"));
            settings = (Settings)ObjectToXmlSerialization.DeserializeObjSettings("settings.xml", typeof(Settings));

            if (settings == null)
            {
                settings = new Settings();
            }

            // The literal "Reports" is turned into a folder under the application base directory;
            // any other value is left as it is.
            if (settings.FullLogFile == "Reports")
            {
                settings.FullLogFile = AppDomain.CurrentDomain.BaseDirectory + @"\Reports";
            }

            // The settings go back to the file even when they were just defaulted or adjusted
            // above.
            XmlObjectSerialization.SerializeObjSettings("settings.xml", settings);
        }
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            managerUI = new ManagerUI(m_Languages, settings);

            // Selections made in the manager window reach App.language through this subscription.
            managerUI.LanguageChangedEvent += View_LanguageChangedEvent;
            managerUI.Show();
        }

        private bool CheckInstanseRunning()
        {
            // The current process is counted too, so a count above one means another instance with
            // the same name exists.
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Count() > 1;
        }
        private static void ConcatDictionaries(ResourceDictionary dict, ResourceDictionary basedict)
        {
            // Keys already in dict are kept, so the language-specific value wins over the base one
            // for any duplicate key.
            if (basedict.Count > 0)
            {
                foreach (var key in basedict.Keys)
                {
                    if (!dict.Contains(key))
                    {
                        dict.Add(key, basedict[key]);
                    }
                }
            }
        }
        private void View_LanguageChangedEvent(CultureInfo language)
        {
            App.language = language;
        }
    }
}
