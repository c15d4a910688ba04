using GlobalTypes.AppData;
using GlobalTypes.Attributes;
using GlobalTypes.Call;
using GlobalTypes.IVR;
using GlobalTypes.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Timers;

namespace GlobalTypes.Queue.Item
{
    /// <summary>
    /// Класс элемента строки в таблице очереди на обзвон
    /// </summary>
  public class QueueItem:INotifyPropertyChanged,IDisposable
  {
    /// <summary>
    /// Событие изменения текущего телефона элемента очереди
    /// </summary>
    public event QueueItemCurrentPhoneChangedHandler EventQueueItemCurrentPhoneChanged;

        /// <summary>
        /// Событие изменения состояния элемента очереди
        /// </summary>
        public event ItemStatesChanged EventItemStateChanged;

    /// <summary>
    /// Рассылка события об измении состояния элемента очереди
    /// </summary>
    /// <param name="item"></param>
    /// <param name="propertyName"></param>
    public void OnEventItemStateChanged(object item,PropertyChangedEventArgs propertyName)
    {
	    // Игнорирующие события
	    if ((propertyName.PropertyName == "AccountName")||
		    (propertyName.PropertyName == "ItemID")||
		    (propertyName.PropertyName == "CallAction")||
		    (propertyName.PropertyName == "Tries")||
		    (propertyName.PropertyName == "SummaryTries"))
			    return;

	    // Names in the list above never reach EventItemStateChanged. The sender is always this
	    // item, even when QueueItemInfo or QueueItemOptions raised the change, because their
	    // PropertyChanged is wired to this method.
	    EventItemStateChanged?.Invoke(this, propertyName);
    }


        /// <summary>
        /// Интерфейс INotifyPropertyChanged реализует возможность автоматического изменения GUI при изменении значения состояния элемента очереди
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Ивент изменения состяния элемента очереди
    /// </summary>
    /// <param name="propertyName"></param>
    public void NotifyPropertyChanged(string propertyName = "")
    {
        // IsItemChanged is set before any handler runs and even when nobody listens. Nothing in
        // this class clears it.
        IsItemChanged = true;
        if (PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // PropertyChanged and EventItemStateChanged get the same name, but only
        // EventItemStateChanged is filtered.
        OnEventItemStateChanged(this,new PropertyChangedEventArgs( propertyName));
    }

    /// <summary>
    /// Состояние обработки данного элемента очереди
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
    QueueItemStates queueItemStates;

    /// <summary>
    /// Поле телефонного номера звонка при обходе вторичных номеров
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
        string currentPhone;

    /// <summary>
    /// Время запуска паузы перед повтором
    /// </summary>
    DateTime repeatTimeStart;

    /// <summary>
    /// Запущена ли пауза перед повтором
    /// </summary>
    public bool IsRepeatTimeSet;

    /// <summary>
    /// Id данного объекта
    /// </summary>
    [CsvIgnore]
    public Guid ItemID { get; set; }

    /// <summary>
    /// Указатель в таблице на порядковый номер записи
    /// </summary>
    [CsvIgnore]
    public int OrderNumber { get; set; }

    /// <summary>
    /// Класс информации об элементе очереди
    /// </summary>
    public QueueItemInfo QueueItemInfo { get; set; }

    /// <summary>
    /// Класс опций элемента очереди
    /// </summary>
    public QueueItemOptions QueueItemOptions { get; set; }

    /// <summary>
    /// Состояние обработки данного элемента очереди
    /// </summary>
    [CsvIgnore]
    public QueueItemStates QueueItemState
    {
      get => queueItemStates;
      set
      {
                // Проверка на перескок элемнта во второй круг
                if (value == QueueItemStates.readyToRepeat && queueItemStates == QueueItemStates.inProgress)
                {
                    // A jump from inProgress straight to readyToRepeat is only written to the
                    // console; the new state is still stored below.
                    Console.WriteLine("Unexpected state change!");
                }

        // Stamped on every assignment, even when the value equals the current state, in the
        // current culture's default format.
        StateChangeTimestamp = DateTime.Now.ToString();
        queueItemStates = value;
                    // When propagation is blocked or on the server side, the field and timestamp
                    // have already changed, but PropertyChanged is not raised and IsItemChanged is
                    // not set.
                    if (!AppData.RegistrationData.BlockPropertChangedPropagation)
                    {
                        // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                        if (!AppData.RegistrationData.IsServerSide)
                        {
                            NotifyPropertyChanged("QueueItemState");
                        }
                    }
      }
    }

    /// <summary>
    /// Действия инициирующие перевод элемента очереди в другое состояние
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
    public QueueItemActions QueueItemAction { get; set; }

    /// <summary>
    /// Текущий телефон в прозвоне вторичных
    /// </summary>
    [CsvIgnore]
    public string CurrentPhone
    {
        get { return currentPhone; }
        set
        {
            currentPhone = value;
            // Raised on every set, even with an unchanged value, and whatever the propagation
            // flags are. It bypasses NotifyPropertyChanged, so IsItemChanged is not set.
            EventQueueItemCurrentPhoneChanged?.Invoke(this);
        }
    }

    /// <summary>
    /// Возникновение какого-либо события, говорящего об обязательности записи элемента базу данных для его сохранения
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
        public bool IsItemChanged { get; set; }

    // Переменные возвращаемых состояний
    /// <summary>
    /// Выбран ли элемент очереди
    /// </summary>
    bool isSelected;

    /// <summary>
    /// Выбран ли элемент очереди
    /// </summary>
    [CsvIgnore]
    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        isSelected = value;
                    // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                    if (!AppData.RegistrationData.BlockPropertChangedPropagation)
                    {
                        // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                        if (!AppData.RegistrationData.IsServerSide)
                        {
                            NotifyPropertyChanged("IsSelected");
                        }
                    }

            }
    }

    /// <summary>
    /// Признак того, что сценарий не может выполняться
    /// </summary>
    [CsvIgnore]
        bool uncompatibleScenario;

    /// <summary>
    /// Состояние обработки до установки признака несовместимого сценария
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
    QueueItemStates stateBeforeUncompatible;

    /// <summary>
    /// Признак того, что сценарий не может выполняться
    /// </summary>
    public bool UncompatibleScenario
    {
      get { return uncompatibleScenario; }
      set
      {
        // prevState is the state held before an earlier true, while the item is still in
        // incorrectScenario; otherwise it is the state at the moment of this set. The false
        // branch still reassigns it, which refreshes StateChangeTimestamp.
        QueueItemStates prevState = (uncompatibleScenario && QueueItemState == QueueItemStates.incorrectScenario) ? stateBeforeUncompatible : QueueItemState;
        stateBeforeUncompatible = prevState;
        uncompatibleScenario = value;
        if (value)
          QueueItemState = QueueItemStates.incorrectScenario;
        else
          QueueItemState = prevState;
                    // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                    if (!AppData.RegistrationData.BlockPropertChangedPropagation)
                    {
                        // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                        if (!AppData.RegistrationData.IsServerSide)
                        {
                            NotifyPropertyChanged("UncompatibleScenario");
                        }
                    }
      }
    }
    /// <summary>
    /// Звонок элемента очереди
    /// </summary>
    [CsvIgnore]
    public Call.Call QueueItemCall { get; set; }

    /// <summary>
    /// Время перехода элемента очереди в требуемое состояние, запись в файл кэша
    /// </summary>
    [CsvIgnore]
    public string StateChangeTimestamp { get; set; }

    /// <summary>
    /// Время начала звонка в строковом варианте
    /// </summary>
    public string QueueItemStartStr
    {
      // The default ToString() is short date plus long time in the current culture, which is the
      // pattern the setter parses back.
      get { return QueueItemStart == DateTime.MinValue ? "" : QueueItemStart.ToString(); }
      set
      {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Empty, unparseable text, or text written under another culture is ignored and
        // QueueItemStart keeps its value. So "" from a MinValue start leaves a copy's start at the
        // time its constructor set.
        if (DateTime.TryParseExact(value, culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.LongTimePattern, culture, DateTimeStyles.None,out DateTime dt))
          QueueItemStart = dt;
      }
    }

    /// <summary>
    /// Время начала звонка
    /// </summary>
    [CsvIgnore]
    public DateTime QueueItemStart { get; set; } = DateTime.MinValue;

    /// <summary>
    /// Ссылка на менджер очереди
    /// </summary>
    public Queue.QueueData Queue { get; set; }

        /// <summary>
        /// Время, когда элемент был помещен в очередь
        /// </summary>
        public DateTime EnqueueueTime { get; set; }

        /// <summary>
        ///    Количество попыток звонка, если телефон занят или недоступен
        /// сделано для встроенного сценария
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public int BusyAttempts {get; set;}
    
        // Переменные промежуточных состояний

        /// <summary>
        /// Счетчик решеток
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public int WrapUpCount { get; set; }

        /// <summary>
        /// Позиция элемента очереди в листе очереди
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public int EnqueueListIndex { get; set; }

        /// <summary>
        /// Код ошибки(если возникла во время прозвона)
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Нажатые кнопки по всем попыткам набора
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public string SummaryEnteredButtons { get; set; }

        /// <summary>
        /// Принятые пользователем кнопки во время проигрывания аудиофайла
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public List<string> EnteredButtonInAttempts { get; set; }

        /// <summary>
        /// Коды ошибок при всех попытках перебора вторичных телефонов
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public string AttemptsErrorCodes { get; set; }

    /// <summary>
    /// Собранные узлами сценария кнопки
    ///  </summary>
  public string NodeCollectedKeys { get; set; }

        /// <summary>
        /// Тултип ошибки сценария
        /// </summary>
        [CsvIgnore]
        public string ScenarioErrorTooltip { get; set; }

        /// <summary>
        /// Список ошибок воспроизведения
        /// </summary>
        [CsvIgnore]
        public List<WavFileFailure> Failures { get; set; }

        /// <summary>
        /// Остановка воспроизведения пользователем
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public bool IsForcedStop { get; set; }

        /// <summary>
        /// Элемент очереди успешно поставлен в очередь
        /// </summary>
        [CsvIgnore]
        public bool IsEnqueueed { get; set; }

        /// <summary>
        /// Элемент очереди был удален
        /// </summary>
        [CsvIgnore]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Видимость строки очереди в таблице
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Время автоматического ответа на звонок
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public DateTime? CallAnswerTime { get; set; }

        /// <summary>
        /// Время автоматического звершения звонка 
        /// </summary>
        public DateTime? CallEndTime { get; set; }

        /// <summary>
        /// Время старта звонка 
        /// </summary>
        public DateTime? CallStartTime { get; set; }

        /// <summary>
        /// Таблица соответствия номера попытки звонка и состояниия звонка, необходимого при проигрывании записей на нескольких телефонных номерах
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public List<string> CallStateByAttempts { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public QueueItem()
        {
            // Info and Options attach this item's OnEventItemStateChanged in their constructors,
            // so they must receive this.
            QueueItemInfo = new QueueItemInfo(this);
            QueueItemOptions = new QueueItemOptions(this);
            QueueItemCall = new Call.Call(this);
            Failures = new List<WavFileFailure>();
            // This overrides the MinValue initializer, so QueueItemStartStr is "" only after
            // MinValue is assigned explicitly.
            QueueItemStart = DateTime.Now;
            CallStateByAttempts = new List<string>();
            BusyAttempts = 3;
            WrapUpCount = 3;
            // -1 lies outside any valid list position.
            EnqueueListIndex = -1;
            ErrorCode = 0;
            NodeCollectedKeys = string.Empty;
            EnteredButtonInAttempts = new List<string>();
            SummaryEnteredButtons = string.Empty;
            ScenarioErrorTooltip = string.Empty;
            IsForcedStop = false;
            IsEnqueueed = false;
            IsDeleted = false;
        }

        /// <summary>
        /// Запуск паузы перед повтором звонка
        /// </summary>
        public void StartRepeatTimer()
        {
            // Each call adds another handler to the global tick, while StopRepeatTimer removes
            // one. Calls must be paired, or RepeatTimer_Elapsed runs more than once per tick.
            // Calling it again restarts the pause from now.
            IsRepeatTimeSet = true;
            repeatTimeStart = DateTime.Now;
            GlobalEvents.EventRepeatTimerTick += RepeatTimer_Elapsed;
        }

        /// <summary>
        /// Остановка паузы перед повтором звонка
        /// </summary>
        public void StopRepeatTimer()
        {
            // Clearing the flag makes any handler still subscribed return without acting.
            IsRepeatTimeSet = false;
            GlobalEvents.EventRepeatTimerTick -= RepeatTimer_Elapsed;
        }

        /// <summary>
        /// Сброс элемента в исходное состояние
        /// </summary>
        public void ResetItem()
        {
            // Unsubscribing first keeps a pending pause from later overwriting idle with
            // readyToRepeat.
            GlobalEvents.EventRepeatTimerTick -= RepeatTimer_Elapsed;
            QueueItemState = QueueItemStates.idle;
        }

        /// <summary>
        /// Проверка истечения паузы перед повтором
        /// </summary>
        private void RepeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The pause is checked only on global ticks. The switch happens on the first tick
            // after it ends, up to one tick interval late.
            if (!IsRepeatTimeSet)
                return;

            DateTime now = DateTime.Now;
            double elapsedMs = (now - repeatTimeStart).TotalMilliseconds;
            // RepeatPauseTime is in seconds: 30 gives a threshold of 30000 ms, and the comparison
            // is strict. The product is computed in int, so values above 2,147,483 seconds wrap
            // around.
            if (elapsedMs > Convert.ToDouble(QueueItemOptions.RepeatPauseTime * 1000))
            {
                if (AppData.RegistrationData.LogLevel > 4 || AppData.RegistrationData.LogCategories.Contains(LogCategory.itemTimerEvents))
                {
                    // "Now" is read again here. Only "Time Mark" is the instant the delta was
                    // measured from.
                    LaNet.TCP.TcpConsole.TcpConsole.WriteLine("Changing state to [Ready to repeat]. Now: " + DateTime.Now.ToString() +
                                                              " Time Mark: " + now.ToString() +
                                                              " Delta: " + elapsedMs.ToString());
                }

                // Assigned whatever the current state is, and before the handler is removed.
                QueueItemState = QueueItemStates.readyToRepeat;
                StopRepeatTimer();
            }
        }

        /// <summary>
        /// Создание копии элемента очереди
        /// </summary>
        public QueueItem Copy()
        {
            // The new item has its own Info, Options, Call and subscriptions. Queue, OrderNumber,
            // Failures, OriginalTries, counters and call settings other than AccountName and
            // CallState stay at constructor defaults.
            QueueItem copy = new QueueItem();
            QueueItemInfo info = copy.QueueItemInfo;
            QueueItemOptions options = copy.QueueItemOptions;

            // Setters run on the copy and may raise its notices. Order matters: a true
            // UncompatibleScenario below replaces this state with incorrectScenario.
            copy.QueueItemState = QueueItemState;
            copy.ItemID = ItemID;
            copy.IsSelected = IsSelected;
            copy.IsDeleted = IsDeleted;
            copy.CurrentPhone = CurrentPhone;
            copy.UncompatibleScenario = UncompatibleScenario;
            copy.QueueItemAction = QueueItemAction;
            copy.QueueItemStartStr = QueueItemStartStr;

            info.CalleeName = QueueItemInfo.CalleeName;
            // Goes through the parsing setter, so phones are rebuilt: each phone's Attempts is 0
            // and only the first is current.
            info.ItemPhonesString = QueueItemInfo.ItemPhonesString;
            info.Prefix = QueueItemInfo.Prefix;
            info.Group = QueueItemInfo.Group;
            info.Priority = QueueItemInfo.Priority;
            info.SummaryAttempts = QueueItemInfo.SummaryAttempts;

            options.Tries = QueueItemOptions.Tries;
            options.RingTime = QueueItemOptions.RingTime;
            options.RepeatPauseTime = QueueItemOptions.RepeatPauseTime;
            info.VariablesString = QueueItemInfo.VariablesString;
            // The same Scenarios list object is shared by source and copy.
            options.Scenarios = QueueItemOptions.Scenarios;
            options.ScenarioName = QueueItemOptions.ScenarioName;

            copy.QueueItemCall.AccountName = QueueItemCall.AccountName;
            copy.QueueItemCall.CallState = QueueItemCall.CallState;
            return copy;
        }

        /// <summary>
        /// Копирование данных элемента в существующий экземпляр
        /// </summary>
        /// <param name="destination">Элемент-приемник</param>
        /// <param name="update">Режим обновления: состояние обработки не переносится</param>
        public QueueItem CopyToInstance(QueueItem destination, bool update = false)
        {
            // In update mode the destination keeps its state, ItemID, action, Queue,
            // SummaryAttempts, AccountName and CallState.
            QueueItemInfo info = destination.QueueItemInfo;
            QueueItemOptions options = destination.QueueItemOptions;
            Call.Call call = destination.QueueItemCall;

            if (!update)
            {
                destination.QueueItemState = QueueItemState;
                destination.ItemID = ItemID;
            }

            destination.IsSelected = IsSelected;
            destination.IsDeleted = IsDeleted;
            destination.OrderNumber = OrderNumber;
            destination.CurrentPhone = CurrentPhone;
            // Even in update mode, a true value forces the destination into incorrectScenario.
            destination.UncompatibleScenario = UncompatibleScenario;
            destination.ScenarioErrorTooltip = ScenarioErrorTooltip;
            // A new list, so later additions don't touch the source; the WavFileFailure objects
            // themselves are shared.
            destination.Failures = new List<WavFileFailure>(Failures);

            if (!update)
                destination.QueueItemAction = QueueItemAction;

            destination.QueueItemStartStr = QueueItemStartStr;

            if (!update)
                destination.Queue = Queue;

            info.CalleeName = QueueItemInfo.CalleeName;
            info.ItemPhonesString = QueueItemInfo.ItemPhonesString;
            info.Prefix = QueueItemInfo.Prefix;
            info.Group = QueueItemInfo.Group;
            info.Priority = QueueItemInfo.Priority;
            info.RequestId = QueueItemInfo.RequestId;

            if (!update)
                info.SummaryAttempts = QueueItemInfo.SummaryAttempts;

            // Update mode restarts the count. With source Tries 2 and OriginalTries 5, the
            // destination gets 5.
            options.Tries = update ? QueueItemOptions.OriginalTries : QueueItemOptions.Tries;
            options.OriginalTries = QueueItemOptions.OriginalTries;
            options.RingTime = QueueItemOptions.RingTime;
            options.RepeatPauseTime = QueueItemOptions.RepeatPauseTime;
            info.VariablesString = QueueItemInfo.VariablesString;
            // The Scenarios list object is shared, unlike Failures above.
            options.Scenarios = QueueItemOptions.Scenarios;
            options.ScenarioName = QueueItemOptions.ScenarioName;
            options.ViewScenarioName = QueueItemOptions.ViewScenarioName;
            options.ConfirmButton = QueueItemOptions.ConfirmButton;
            options.MinListenedPercent = QueueItemOptions.MinListenedPercent;

            if (!update)
            {
                call.AccountName = QueueItemCall.AccountName;
                call.CallState = QueueItemCall.CallState;
            }

            call.MinimumListenedTime = QueueItemCall.MinimumListenedTime;
            call.MinimumPercent = QueueItemCall.MinimumPercent;
            call.RecordRequired = QueueItemCall.RecordRequired;
            call.Prefix = QueueItemCall.Prefix;
            return destination;
        }

        /// <summary>
        /// Освобождение ресурсов и отписка от событий
        /// </summary>
        public void Dispose()
        {
            // The global event keeps a reference to this item until the handler is removed.
            GlobalEvents.EventRepeatTimerTick -= RepeatTimer_Elapsed;
            QueueItemCall?.Dispose();
            // Dispose(this) detaches this item's handler; the parameterless Dispose of these
            // classes does nothing.
            QueueItemOptions?.Dispose(this);
            QueueItemInfo?.Dispose(this);
        }

        ~QueueItem()
        {
            Dispose();
        }
    }
}
