/*
 * A timer tick callback taking a sender and high-resolution elapsed arguments.
 */
using GlobalTypes.Extensions;

public delegate void PacketTimerTick(object sender, HighResolutionTimerElapsedEventArgs e);
