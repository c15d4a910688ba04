/*
 * Holds a QueueItem passed to the constructor in a public property and, on load, sets the date
 * editor's culture to App.language. The closing, Apply and Cancel handlers are empty, so this code
 * never changes the item.
 */
using GlobalTypes.Queue.Item;
using System.Windows;

namespace OCM_Manager.Subforms
{
    public partial class ItemWindow : Window
    {
        #region Поля

        public QueueItem queueItem
        {
            get;
            set;
        }

        #endregion

        #region Конструктор

        public ItemWindow(QueueItem queueItem)
        {
            this.queueItem = queueItem;          

            InitializeComponent();
        }
        #endregion

        #region Окно

        #region Загрузка и закрытие

        private void itemWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is read from App.language when the window loads, not when it is
            // constructed.
            dateTimeEdit.CultureInfo = App.language;
        }

        private void itemWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        #endregion

        #endregion

        #region Кнопки

        #region Apply button

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Cancel button

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #endregion
    }
}
