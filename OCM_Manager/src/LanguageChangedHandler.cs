/*
 * Declares a callback that passes the newly selected culture to listeners.
 */
using System.Globalization;

namespace OCM_Manager
{
    public delegate void LanguageChangedHandler(CultureInfo language);
}
