using GlobalTypes.AppData;
using GlobalTypes.Attributes;
using GlobalTypes.Configurations.IVR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GlobalTypes.Queue.Item
{
    /// <summary>
    /// Дополнительные опции элемента очереди
    /// </summary>
    public  class QueueItemOptions: INotifyPropertyChanged,IDisposable
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="item">Ссылка на текущий класс</param>
    public QueueItemOptions(QueueItem item)
    {
        // Defaults below raise no notice, and the owning item's handler is attached only after
        // them.
        PropertyChanged -= item.OnEventItemStateChanged;
      scnName=string.Empty;
      ViewScenarioName= string.Empty;
      Scenarios=new List<string>();

        PropertyChanged += item.OnEventItemStateChanged;
    }

        /// <summary>
        /// Количество попыток обзвонов
        /// </summary>
        [CsvIgnore]
        public int OriginalTries { get; set; } = 5;

        /// <summary>
        /// Starts equal to OriginalTries, which CopyToInstance in update mode copies back into
        /// Tries.
        /// </summary>
        private int tries=5;

    /// <summary>
    /// Сценарий
    /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        string scnName;

        /// <summary>
        /// Конфигурация сценария
        /// </summary>
        [CsvIgnore]
        [JsonIgnore]
        public IvrConfiguration scenario { get; set; }

    /// <summary>
    /// Сценарий
    /// </summary>
    public string ScenarioName
    {
      get => scnName;
      set
      {
        scnName = value;
      }
    }

    /// <summary>
    /// Отображаемое имя сценария
    /// </summary>
    public string ViewScenarioName { get; set; }

    /// <summary>
    /// Перечень сценариев для последующего отображения
    /// </summary>
    [CsvIgnore]
    public List<string> Scenarios { get; set; }

    /// <summary>
    /// Время паузы между наборами в секундах
    /// </summary>
    public int RepeatPauseTime { get; set; } = 30;

    /// <summary>
    /// Время ожидания ответа на звонок в секундах
    /// </summary>
    public int RingTime { get; set; } = 25;

    /// <summary>
    /// Количество попыток обзвонов
    /// </summary>
    public int Tries
    {
      get => tries;
      set
      {
        // The notice reaches the owning item's OnEventItemStateChanged, which drops "Tries". The
        // item's IsItemChanged is not set.
        tries = value;
                // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
            if (!AppData.RegistrationData.BlockPropertChangedPropagation)
            {
                if (!AppData.RegistrationData.IsServerSide)
                {
                    NotifyPropertyChanged("Tries");
                }
            }
      }
    }

    /// <summary>
    /// Минимальное время воспроизведения для встроенного проигрывателя (секунды)
    /// </summary>
    [CsvIgnore]
    public int MinListenedTime { get; set; }

    /// <summary>
    /// Минимальный процент воспроизведения от длины файла для встроенного проигрывателя (в процентах 0-100)
    /// </summary>
    public double MinListenedPercent { get; set; } = 70;

    /// <summary>
    /// Кнопка звонка для сценария с записью
    /// </summary>
    public string ConfirmButton { get; set; } = string.Empty;

    /// <summary>
    /// Запись требует прослушивания (если Yes, то сценарий не завершится, пока записбудет прослушана дотечения Min% или x сек)
    /// </summary>
    public int RecordRequired { get; set; } = 0;

    /// <summary>
    /// Короткое имя файла для визуализации в таблице
    /// </summary>
    [CsvIgnore]
    public string WavFileName { get; set; } = string.Empty;

    /// <summary>
    /// Всплывающая подсказка
    /// </summary>
    [CsvIgnore]
    public string ScenarioToolTip
    {
      get
      {
        // With no ConfirmButton the percent is shown, e.g. 70 gives "70%". The number uses the
        // current culture, so 72.5 may read "72,5%".
        if (string.IsNullOrEmpty(ConfirmButton))
          return MinListenedPercent.ToString() + "%";
        else
          return ConfirmButton;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName = "")
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

      public void Dispose()
      {
      }

      /// <summary>
      /// Removes only the given item's handler; the finalizer calls the parameterless Dispose,
      /// which removes nothing.
      /// </summary>
      public void Dispose(QueueItem item = null)
      {
          if (item != null)
          {
              PropertyChanged -= item.OnEventItemStateChanged;
          }
      }

      ~QueueItemOptions()
        {
            Dispose();
        }
    }
}
