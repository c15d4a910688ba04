using GlobalTypes.IVR;
using NAudio.Wave;

namespace CallManager.IVR
{
    /// <summary>
    /// Эта функция в транзитной функции для модуля IVR
    /// Она вызывает нативную функцию CallManager
    /// </summary>
    public delegate void NodeCompleted(IvrNode completedNode);

    /// <summary>
    /// Это событие возникает в модуле IVR, когда модуль пройден полностью и является транзитной функцией
    /// Она вызывает нативную функцию CallManager для обращения к ней из другого потока
    /// </summary>
    /// <param name="nodeExitPointer">Тип выхода из модуля IVR</param>
    public delegate void StepPassed(ExitPointer nodeExitPointer);

    /// <summary>
    /// Это событие возникает в модуле IVR, когда модуль закрывается и является транзитной функцией
    /// Она вызывает нативную функцию CallManager для обращения к ней из другого потока
    /// </summary>
    public delegate void IvrCompleted(ExitInstructions finalAction);

    /// <summary>
    /// Asked by the menu module when the call should be put on hold.
    /// </summary>
    public delegate void RequestHoldHandler();

    /// <summary>
    /// Это событие возникает в модуле IVR, когда модуль закрывается и является транзитной функцией
    /// Она вызывает нативную функцию CallManager для обращения к ней из другого потока
    /// </summary>
    public delegate void IVR_ClosedHandler();

    /// <summary>
    /// Paired with UnmuteSipClientMicrophone so the client microphone is silent while the menu
    /// runs.
    /// </summary>
    public delegate void MuteSipClientMicrophone();

    public delegate void UnmuteSipClientMicrophone();

    /// <summary>
    /// Uses the same exit modes as transfers, with an optional result value.
    /// </summary>
    public delegate void GetVariableComplitedHandler(ExitModes exitMode, object parameter = null);

    /// <summary>
    /// Carries a tone already mapped to a phone key.
    /// </summary>
    public delegate void DtmfToneDetected(PhoneKey phoneKey);

    public delegate void ScenarioLoaded();

    /// <summary>
    /// Raised when playback of an RTP event sequence ends.
    /// </summary>
    public delegate void RTP_EventPlayComplete(PlayRtpEvent pm);

    /// <summary>
    /// Raised for each RTP event sample ready to send.
    /// </summary>
    public delegate void RTP_EventSampleReady(PlayRtpEvent pm);
}
