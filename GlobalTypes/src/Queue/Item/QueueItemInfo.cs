using GlobalTypes.AppData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GlobalTypes.Log;
using GlobalTypes.Attributes;
using GlobalTypes.Call;
using GlobalTypes.IVR;
using GlobalTypes.Configurations.IVR;
using Newtonsoft.Json;

namespace GlobalTypes.Queue.Item
{
    /// <summary>
    /// Информация об элементе очереди
    /// </summary>
    public class QueueItemInfo : INotifyPropertyChanged,IDisposable
  {
    private int summarryAttempts;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="item">Ссылка на исходный класс</param>
    public QueueItemInfo(QueueItem item)
    {
	    PropertyChanged -= item.OnEventItemStateChanged;

      ItemPhones = new List<QueueItemPhone>();
      RequestId =  0;
      CalleeName = "Callee";
      // This runs before the owning item's handler is attached below, so construction raises no
      // item event.
      SummaryAttempts = 0;
      ItemPhonesString = string.Empty;
      Group = string.Empty;
      Priority = 0;
      VariablesString = string.Empty;

	    PropertyChanged += item.OnEventItemStateChanged;
    }

    /// <summary>
    /// Имя абонента
    /// </summary>
    public string CalleeName { get; set; }

    /// <summary>
    /// Id аккаунта абона в БД
    /// </summary>
    public long CalleeId { get; set; }

    /// <summary>
    /// Id заявки в БД
    /// </summary>
    public long RequestId { get; set; }

    /// <summary>
    /// Группа абонента, принадлежнащая из ком сценарии
    /// </summary>
    public string Group { get; set; }

    /// <summary>
    /// Приоритет списка абонентов
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    ///  Состояние обзвона
    /// </summary>
    [CsvIgnore]
    public CallResults State { get; set; }

    /// <summary>
    /// Список номеров телефонов
    /// </summary>
    [CsvIgnore]
    public List<QueueItemPhone> ItemPhones { get; set; }

    /// <summary>
    /// Текущий телефонный индекс в ItemPhones
    /// </summary>
    [CsvIgnore]
        [JsonIgnore]
        public int CurrentPhoneIndex { get; set; }

	/// <summary>
	/// Внутреннее хранилище счетчика обзвонов для просмотра
	/// </summary>
	[CsvIgnore]
	public int SummaryAttempts
	{
	  // Its notice reaches the owning item's OnEventItemStateChanged, which passes
	  // "SummaryAttempts" on, but the item's IsItemChanged is not set.
	  get => summarryAttempts;
	  set
	  {
		summarryAttempts = value;
                    // Не сообщаем об изменении свойств на сервере. Рассылка по click-to-call
                    if (!AppData.RegistrationData.BlockPropertChangedPropagation)
                    {
                        if (!AppData.RegistrationData.IsServerSide)
                        {
                            NotifyPropertyChanged("SummaryAttempts");
                        }
                    }
	  }
	}

          [CsvIgnore]
          private List<int> variables;

    /// <summary>
    /// Переменные
    /// </summary>
    [CsvIgnore]
    [JsonIgnore]
        public List<int> Variables
          {
            get { return variables; }
            set
            {
              // VariablesString is rebuilt from the list: [1,2,3] gives "1,2,3", and null or empty
              // gives "". Setting VariablesString directly does not update this list.
              variables = value;
              string varsStr = string.Empty;
              if (variables != null)
                foreach (int t in variables)
                  varsStr += t.ToString() + ",";

              VariablesString = varsStr.TrimEnd(',');
            }
          }

    /// <summary>
    /// Префикс к телефонному номеру
    /// </summary>
    public string Prefix { get; set; }

    /// <summary>
    /// Телефонные номерах
    /// </summary>
    public string ItemPhonesString
    {
      get
      {
        // Joined with ';': phones "111" and "222" give "111;222". A null list gives "".
        string phoneString = string.Empty;
        if (ItemPhones != null)
          foreach (QueueItemPhone item in ItemPhones)
            phoneString += item.Phone + ";";

        return phoneString.TrimEnd(';');
      }
      set
      {
        // Избавляемся от всех вариантов разделителей
        var phonestring = value.Replace(" ", "").Replace(",", ";").Replace(".", ";").Replace(":", ";");

        if (string.IsNullOrEmpty(phonestring))
        {
          if (ItemPhones != null)
            ItemPhones.Clear();
        }
        else
        {
          // If ItemPhones is null, a non-empty value is dropped.
          if (ItemPhones != null)
          {
            ItemPhones.Clear();
            for (int i = 0; i < phonestring.Split(';').Length; i++)
            {
              // The raw segment is compared with phones already stored, so "111;111" adds one
              // phone when RestoreZero is false.
              if (!string.IsNullOrEmpty(phonestring.Split(';')[i]) && ItemPhones.Where(item => !string.IsNullOrEmpty(item.Phone) && item.Phone == phonestring.Split(';')[i]).Count() == 0)
              {
                ItemPhones.Add(new QueueItemPhone
                {
                  Phone = phonestring.Split(';')[i].StartsWith("0") || AppData.RegistrationData.RestoreZero == false ? phonestring.Split(';')[i] : "0" + phonestring.Split(';')[i],
                  Attempts = 0,
                  IsCurrent = ItemPhones.Count == 0
                });
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Переменные
    /// </summary>
        public string VariablesString { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName = "")
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

      public void Dispose()
      {
          
      }

      public void Dispose(QueueItem item=null)
      {
          if (item != null)
          {
              PropertyChanged -= item.OnEventItemStateChanged;
          }
      }

      ~QueueItemInfo()
      {
          Dispose();
      }
  }
}
