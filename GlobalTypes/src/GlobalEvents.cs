/*
 * Exposes process-wide static events, each paired with a raiser method that invokes it only when
 * it has subscribers, so raising an event with none does nothing. The queue number request is a
 * query: its raiser returns the subscriber's result, or -1 when nobody listens.
 */
using GlobalTypes.Extensions;
using System;

public delegate void PacketTimerTick(object sender, HighResolutionTimerElapsedEventArgs e);
public delegate void CoreDisposedHandler();
public delegate int GetInQueueNumberHandler(string forCalledNumber, string caller);

/// <summary>
/// Представляет глобальные события
/// </summary>
public class GlobalEvents
{
    public static event CoreDisposedHandler CoreDisposedEvent;
    /// <summary>
    /// Core disposed event listener
    /// </summary>
    public static void On_CoreDisposedEvent()
    {
        if (CoreDisposedEvent != null)
        {
            CoreDisposedEvent();
        }
    }

    public static Delegate[] GetInvocations()
    {
        // Requires at least one subscriber; with none the event is null and this throws
        // NullReferenceException.
        return CoreDisposedEvent.GetInvocationList();
    }

    public static event PacketTimerTick EventPacketTimerTick;
    public static void On_EventPacketTimerTick(object sender, HighResolutionTimerElapsedEventArgs e)
    {
        if (EventPacketTimerTick != null)
            EventPacketTimerTick(sender, e);
    }

    public static event System.Timers.ElapsedEventHandler EventRepeatTimerTick;
    /// <summary>
    /// Sender and arguments pass through unchanged.
    /// </summary>
    public static void On_EventRepeatTimerTick(Object senser, System.Timers.ElapsedEventArgs e)
    {
        if (EventRepeatTimerTick != null)
            EventRepeatTimerTick(senser, e);
    }

    public static event System.Timers.ElapsedEventHandler EventKeyWaitTimerTick;
    public static void On_EventKeyWaitTimerTick(Object senser, System.Timers.ElapsedEventArgs e)
    {
        if (EventKeyWaitTimerTick != null)
            EventKeyWaitTimerTick(senser, e);
    }

    // Event get session's queue number
    public static event GetInQueueNumberHandler EventGetInQueueNumberRequest;
    /// <summary>
    /// With several subscribers the multicast call runs them all but returns only the last
    /// handler's value, so handlers returning 2 then 5 yield 5.
    /// </summary>
    public static int On_EventGetInQueueNumberRequest(string forCalledNumber, string caller)
    {
        int res = -1;

        if (EventGetInQueueNumberRequest != null)
        {
            res = EventGetInQueueNumberRequest(forCalledNumber, caller);
        }

        return res;
    }
}
