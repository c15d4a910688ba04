using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;

namespace CallManager.IVR
{
    /// <summary>
    /// Это событие возникает в модуле IVR, когда модуль переводит не может выполнить перевод
    /// Транзитная функция от IVR к CallManager, для обращения из другого потока, контекст CallManager
    /// </summary>
    /// <param name="exitMode">Способ выхода из модуля IVR в результате выполнения перевода</param>
    public delegate void TransferModuleCompletedHandler(ExitModes exitMode, object parameter = null);

    /// <summary>
    /// How the transfer or variable step ended; the numeric values are fixed.
    /// </summary>
    public enum ExitModes
    {
        /// <summary>
        /// Основной способ выхода из модуля IVR, при котором перевод выполнен успешно
        /// </summary>
        OnSuccess = 0,

        /// <summary>
        /// Этот способ выхода применяется, когда истекает время выполнения перевода
        /// </summary>
        OnTimer = 1,

        /// <summary>
        /// Этот способ выхода применяется, когда в ходе выполнения перевода произошёл сбой
        /// </summary>
        OnError = 2,
        /// <summary>
        /// Lets the caller go on instead of ending the step.
        /// </summary>
        Continue = 3
    }
}
