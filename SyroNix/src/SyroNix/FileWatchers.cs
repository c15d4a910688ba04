using GlobalTypes;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.Users;
using GlobalTypes.Interaction;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using LaNet.TCP.TcpConsole;
using SyroNix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using CallManager;

namespace SyroNix
{
    /// <summary>
    /// Watches the settings, accounts, customer keys, users and queue files in the application
    /// folder and raises one event per kind of change.
    /// </summary>
    public class FileWhatchers
    {
        #region Delegates & Events

        public event QueueFileChangedHandler EventQueueFileChanged;

        public event SettingsFileChangedHandler EventSettingsFileChanged;

        public event AccountsFileChangedHandler EventAccountsFileChanged;

        public event CustomerKeysFileChangedHandler EventCustomerKeysFileChanged;

        public event UserSettingsChangedHandler EventUserRightsChanged;

        #endregion

        public Core core;
      
        public QueuedSystemFileWatcher UsersConfigWatcher = new QueuedSystemFileWatcher();
        public QueuedSystemFileWatcher SettingsConfigWatcher = new QueuedSystemFileWatcher();
        public QueuedSystemFileWatcher AccountsConfigWatcher = new QueuedSystemFileWatcher();
        public QueuedSystemFileWatcher QueueWatcher = new QueuedSystemFileWatcher();
        public QueuedSystemFileWatcher CsvQueueWatcher = new QueuedSystemFileWatcher();
        public QueuedSystemFileWatcher CustomerKeysWatcher = new QueuedSystemFileWatcher();
        /// <summary>
        /// Holds a pending "created" notice for the queue files, so that a Changed event arriving
        /// soon after can cancel it.
        /// </summary>
        private Timer createEventTimer; //CSV queue file getting created twice on each save (Excel thing)

        public FileWhatchers(Core core)
        {
            this.core = core;

            SettingsConfigWatcher.Path = AppDomain.CurrentDomain.BaseDirectory;
            SettingsConfigWatcher.Filter = "settings.xml";
            SettingsConfigWatcher.EnableRaisingEvents = true;
            SettingsConfigWatcher.EventChanged += SettingsConfigWatcher_EventChanged;
            // Created events on this file are subscribed to but do nothing. Only Changed events
            // reload the settings.
            SettingsConfigWatcher.EventCreated += SettingsConfigWatcher_EventCreated; ;
            
            AccountsConfigWatcher.Path = AppDomain.CurrentDomain.BaseDirectory;
            AccountsConfigWatcher.Filter = "ocmsipaccounts.xml";
            AccountsConfigWatcher.EnableRaisingEvents = true;
            AccountsConfigWatcher.EventChanged += AccountsConfigWatcher_EventChanged;
            AccountsConfigWatcher.EventCreated += AccountsConfigWatcher_EventCreated;

            CustomerKeysWatcher.Path = AppDomain.CurrentDomain.BaseDirectory;
            CustomerKeysWatcher.Filter = "customerKeys.txt";
            CustomerKeysWatcher.EnableRaisingEvents = true;
            CustomerKeysWatcher.EventChanged += CustomerKeysWatcher_EventChanged;
            CustomerKeysWatcher.EventCreated += CustomerKeysWatcher_EventCreated;

            UsersConfigWatcher.Path = AppDomain.CurrentDomain.BaseDirectory;
            UsersConfigWatcher.Filter = "ocmusers.xml";
            UsersConfigWatcher.EnableRaisingEvents = true;
            UsersConfigWatcher.EventChanged += UsersConfigWatcher_Changed;
            UsersConfigWatcher.EventCreated += UsersConfigWatcher_Created;

            // The xlsx and csv queue watchers share the same handlers, so both raise
            // EventQueueFileChanged with the full path of whichever file changed.
            QueueWatcher.Path = AppDomain.CurrentDomain.BaseDirectory + "/Queue";
            QueueWatcher.Filter = "q.xlsx";
            QueueWatcher.EnableRaisingEvents = true;
            QueueWatcher.EventChanged += QueueWatcher_Changed;
            QueueWatcher.EventCreated += QueueWatcher_Created;
            QueueWatcher.EventDeleted += QueueWatcher_Deleted;
            QueueWatcher.EventRenamed += QueueWatcher_Renamed;


            CsvQueueWatcher.Path = AppDomain.CurrentDomain.BaseDirectory + "/Queue";
            CsvQueueWatcher.Filter = "q.csv";
            CsvQueueWatcher.EnableRaisingEvents = true;
            CsvQueueWatcher.EventChanged += QueueWatcher_Changed;
            CsvQueueWatcher.EventCreated += QueueWatcher_Created;
            CsvQueueWatcher.EventDeleted += QueueWatcher_Deleted;
            CsvQueueWatcher.EventRenamed += QueueWatcher_Renamed;
        }

        private void SettingsConfigWatcher_EventCreated(object sender, FileSystemEventArgs e)
        {

        }

        private void SettingsConfigWatcher_EventChanged(object sender, FileSystemEventArgs e)
        {
            MakeSettingsChange(true, e);
        }

        /// <summary>
        /// Runs on its own thread so the watcher callback returns at once. The 300 ms sleep gives
        /// the writer time to finish and release the file before subscribers read it.
        /// </summary>
        private void MakeSettingsChange(bool changedEvent, FileSystemEventArgs e)
        {
            Thread fileThread = new Thread(() =>
            {
                TcpConsole.WriteLine($"File {e.FullPath}{(changedEvent ? " changed." : " created.")}");
                Thread.Sleep(300);
                EventSettingsFileChanged?.Invoke();
            });
            fileThread.Name = "Settings File Change Thread";
            fileThread.IsBackground = true;
            fileThread.Start();
        }

        private void AccountsConfigWatcher_EventCreated(object sender, FileSystemEventArgs e)
        {
            
        }

        private void AccountsConfigWatcher_EventChanged(object sender, FileSystemEventArgs e)
        {
            MakeAccountsChange(true, e);
        }

        private void MakeAccountsChange(bool changedEvent, FileSystemEventArgs e)
        {
            Thread fileThread = new Thread(() =>
            {
                TcpConsole.WriteLine($"File {e.FullPath}{(changedEvent ? " changed." : " created.")}");
                Thread.Sleep(300);
                EventAccountsFileChanged?.Invoke();
            });
            fileThread.Name = "Accounts File Change Thread";
            fileThread.IsBackground = true;
            fileThread.Start();
        }


        private void CustomerKeysWatcher_EventCreated(object sender, FileSystemEventArgs e)
        {

        }

        private void CustomerKeysWatcher_EventChanged(object sender, FileSystemEventArgs e)
        {
            MakeCustomerKeysChange(true, e);
        }

        private void MakeCustomerKeysChange(bool changedEvent, FileSystemEventArgs e)
        {
            Thread fileThread = new Thread(() =>
            {
                TcpConsole.WriteLine($"File {e.FullPath}{(changedEvent ? " changed." : " created.")}");
                Thread.Sleep(300);
                EventCustomerKeysFileChanged?.Invoke();
            });
            // The thread name repeats the settings thread's name, so the two are indistinguishable
            // in thread listings.
            fileThread.Name = "Settings File Change Thread";
            fileThread.IsBackground = true;
            fileThread.Start();
        }

        private void UsersConfigWatcher_Created(object sender, FileSystemEventArgs e)
        {
            MakeUsersChange(false, e);
        }

        private void UsersConfigWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            MakeUsersChange(true, e);
        }

        /// <summary>
        /// Reloads ocmusers.xml into core and the static OCM_Users, then notifies subscribers and
        /// pushes the user list to connected clients. The reload must come first so both see the
        /// new list.
        /// </summary>
        private void MakeUsersChange(bool changedEvent, FileSystemEventArgs e)
        {
            Thread fileThread = new Thread(() =>
            {
                TcpConsole.WriteLine($"File {e.FullPath}{(changedEvent ? " changed." : " created.")}");
                Thread.Sleep(300);

                core.ocm_Users = (List<User>)XmlObjectSerialization.DeserializeObjSettings("ocmusers.xml", typeof(List<User>));
                OCM_Users.OcmUsers = core.ocm_Users;

                //Propagates changes to connected executive clients
                Jupdate update = new Jupdate
                {
                    Header = Jheaders.Update,
                    UPDATE_INSTRUCTION = Jinstructions.SendingUsers,
                    USERS = core.ocm_Users
                };

                EventUserRightsChanged?.Invoke();
                Core.On_EventDataTick(update.SerializeObjectNoCache(), false, true);
                
            });
            fileThread.Name = "Users File Change Thread";
            fileThread.IsBackground = true;
            fileThread.Start();
        }

        /// <summary>
        /// Defers the "created" notice by 500 ms. A Changed event in that window cancels it, so a
        /// save that recreates the file is reported once, as changed.
        /// </summary>
        private void QueueWatcher_Created(object sender, FileSystemEventArgs e)
        {
            createEventTimer = new Timer(500);
            createEventTimer.Elapsed += (_sender, _e) => CreateEventTimerCallback(sender, e);
            createEventTimer.AutoReset = false;
            createEventTimer.Start();
        }

        /// <summary>
        /// A Changed event cancels any pending "created" notice before it reports the change
        /// itself.
        /// </summary>
        private void QueueWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (createEventTimer != null)
            {
                createEventTimer.Stop();
                createEventTimer.Dispose();
                createEventTimer = null;
            }

            MakeQueueChange(FileAction.changed, e);
        }

        private void QueueWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            MakeQueueChange(FileAction.deleted, e);
        }

        private void QueueWatcher_Renamed(object sender, FileSystemEventArgs e)
        {
            MakeQueueChange(FileAction.renamed, e);
        }

        private void MakeQueueChange(FileAction fileAction, FileSystemEventArgs e)
        {
            TcpConsole.WriteLine($"Queue File {e.FullPath} has been {fileAction.ToString()}");
            EventQueueFileChanged?.Invoke(e.FullPath, fileAction);
        }

        /// <summary>
        /// Clears the timer before raising the event so that a later Created event starts a new
        /// timer.
        /// </summary>
        private void CreateEventTimerCallback(object sender, FileSystemEventArgs e)
        {
            if (createEventTimer != null)
            {
                createEventTimer.Stop();
                createEventTimer.Dispose();
                createEventTimer = null;
            }
            MakeQueueChange(FileAction.created, e);
        }
    }

    #region Condensed and modified from http://stackoverflow.com/questions/1764809/filesystemwatcher-changed-event-is-raised-twice
    /// <summary>
    /// A FileSystemWatcher that folds bursts of events of the same kind, arriving within 500 ms,
    /// into a single event. Subscribe to the Event* events, not to the base events.
    /// </summary>
    public class QueuedSystemFileWatcher : FileSystemWatcher
    {
        public new event FileSystemEventHandler EventCreated;
        public new event FileSystemEventHandler EventChanged;
        public new event FileSystemEventHandler EventDeleted;
        public new event FileSystemEventHandler EventRenamed;
        /// <summary>
        /// Keeps the arguments of the most recent Created event. It is not read inside this class.
        /// </summary>
        public FileSystemEventArgs e;
        private Timer ChangedQueueTimer { get; set; }
        private readonly object changedQueueLock = new object();
        private Queue<Tuple<object, FileSystemEventArgs>> ChangedEventArgumentsQueue { get; set; }
        private Timer CreatedQueueTimer { get; set; }
        private Queue<Tuple<object, FileSystemEventArgs>>CreatedEventArgumentsQueue { get; set; }
        private Timer DeletedQueueTimer { get; set; }
        private Queue<Tuple<object, FileSystemEventArgs>> DeletedEventArgumentsQueue { get; set; }
        private Timer RenamedQueueTimer { get; set; }
        private Queue<Tuple<object, FileSystemEventArgs>> RenamedEventArgumentsQueue { get; set; }

        public QueuedSystemFileWatcher()
        {
            CreatedEventArgumentsQueue = new Queue<Tuple<object, FileSystemEventArgs>>();
            ChangedEventArgumentsQueue = new Queue<Tuple<object, FileSystemEventArgs>>();
            DeletedEventArgumentsQueue = new Queue<Tuple<object, FileSystemEventArgs>>();
            RenamedEventArgumentsQueue = new Queue<Tuple<object, FileSystemEventArgs>>();

            Changed += QueuedSystemFileWatcher_Changed;
            Created += QueuedSystemFileWatcher_Created;
            Deleted += QueuedSystemFileWatcher_Deleted;
            Renamed += QueuedSystemFileWatcher_Renamed;
        }

        private void QueuedSystemFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The first Changed event starts a 500 ms one-shot timer, and each later one restarts
            // it. The event fires only after 500 ms of quiet.
            lock (changedQueueLock)
            {
            if (ChangedQueueTimer == null)
            {
                ChangedQueueTimer = new Timer(500);
                ChangedQueueTimer.AutoReset = false;
                ChangedQueueTimer.Elapsed += (_sender, _e) =>
                 {
                    // Dequeue returns the first queued entry, so subscribers get the earliest
                    // arguments of the burst. The rest are cleared.
                    Tuple<object,FileSystemEventArgs>last;
                    lock (changedQueueLock)
                    {
                        last = ChangedEventArgumentsQueue.Dequeue();
                        ChangedEventArgumentsQueue.Clear();
                        ChangedQueueTimer.Dispose();
                        ChangedQueueTimer = null;
                    }
                    EventChanged?.Invoke(last.Item1, last.Item2);
                 };
                ChangedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
                ChangedQueueTimer.Start();
            }
            else
            {
                ChangedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
                ChangedQueueTimer.Stop();
                ChangedQueueTimer.Start();
            }
            }
        }

        private void QueuedSystemFileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            this.e = e;
            // Unlike Changed, Created, Deleted and Renamed do not restart their timer. They fire
            // 500 ms after the first event of a burst. These timers keep AutoReset at its default
            // of true, and the handler disposes the timer before it can fire again.
            if (CreatedQueueTimer == null)
            {
                CreatedQueueTimer = new Timer(500);
                CreatedQueueTimer.Elapsed += (_sender, _e) =>
                {
                    CreatedQueueTimer.Dispose();
                    Tuple<object,FileSystemEventArgs> last = CreatedEventArgumentsQueue.Dequeue();
                    CreatedEventArgumentsQueue.Clear();
                    CreatedQueueTimer = null;
                    EventCreated?.Invoke(last.Item1,last.Item2);
                };
                CreatedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
                CreatedQueueTimer.Start();
            }
            else
            {
               CreatedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
            }
        }

        private void QueuedSystemFileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (DeletedQueueTimer == null)
            {
                DeletedQueueTimer = new Timer(500);
                DeletedQueueTimer.Elapsed += (_sender, _e) =>
                {
                    DeletedQueueTimer.Dispose();
                    Tuple<object, FileSystemEventArgs> last = DeletedEventArgumentsQueue.Dequeue();
                    DeletedEventArgumentsQueue.Clear();
                    DeletedQueueTimer = null;
                    EventDeleted?.Invoke(last.Item1, last.Item2);
                };
                DeletedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
                DeletedQueueTimer.Start();
            }
            else
            {
                DeletedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
            }
        }

        private void QueuedSystemFileWatcher_Renamed(object sender, FileSystemEventArgs e)
        {
            if (RenamedQueueTimer == null)
            {

                RenamedQueueTimer = new Timer(500);
                RenamedQueueTimer.Elapsed += (_sender, _e) =>
                {
                    RenamedQueueTimer.Dispose();
                    Tuple<object, FileSystemEventArgs> last = RenamedEventArgumentsQueue.Dequeue();
                    RenamedEventArgumentsQueue.Clear();
                    RenamedQueueTimer = null;
                    EventRenamed?.Invoke(last.Item1, last.Item2);
                };
                RenamedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
                RenamedQueueTimer.Start();
            }
            else
            {
                RenamedEventArgumentsQueue.Enqueue(new Tuple<object, FileSystemEventArgs>(sender, e));
            }
        }
    }
    #endregion
}
