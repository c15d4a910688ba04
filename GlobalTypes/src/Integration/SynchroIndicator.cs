/*
 * Keeps a string color name for a connection indicator and raises PropertyChanged each time that
 * color is assigned. Setting IsRequired to false forces "Gray". Setting ConnectionState while
 * IsRequired is true picks "Green" for Opened and "Red" for any other state. Setting IsRequired to
 * true does not recompute the color; it follows the connection again only on the next
 * ConnectionState assignment.
 */
namespace GlobalTypes.Integration
{
    using System.ComponentModel;
    using System.Data;
    using System.Security;

    using LaNet.TCP;

    /// <summary>
    /// The synchro indicator.
    /// </summary>
    public class SynchroIndicator : INotifyPropertyChanged
    {
        #region Свойства

        private bool isRequired; // Bгрузка по таймеру 
        public bool IsRequired
        {
            get
            {
                return isRequired;
            }

            set
            {
                isRequired = value;

                if (!isRequired)
                {
                    this.IndicatorColor = "Gray";
                }
            }
        }


        private ConnectionStates cs;


        public ConnectionStates ConnectionState
        {
            get
            {
                return cs;
            }

            set
            {
                cs = value;

                // When not required, the state is still stored but the color is left as it was.
                if (this.isRequired)
                {
                    if (cs == ConnectionStates.Opened)
                    {
                        
                        this.IndicatorColor = "Green";
                    }
                    else
                    {
                        
                        this.IndicatorColor = "Red";
                    }
                }
            }
        }


        private string indicatorState;
        public string IndicatorColor
        {
            get
            {
                return this.indicatorState;
            }

            set
            {
                this.indicatorState = value;
                // Raised on every assignment, even when the new color equals the old one.
                NotifyPropertyChanged("IndicatorColor");
            }
        }

        /// <summary>
        /// Starts with IsRequired false and IndicatorColor null until a setter assigns it.
        /// </summary>
        public SynchroIndicator()
        {
        }
        #endregion


        #region Наблюдатель

        /// <summary>
        /// The property changed event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The notify property changed.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        public void NotifyPropertyChanged(string propertyName = "")
        {
            // The event is null when there are no subscribers, so notification is skipped then.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
