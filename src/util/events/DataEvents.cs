/*
 * Generic event arguments carry one payload and a Cancel or Handled flag that a handler sets for
 * the raiser to read; Raise does nothing when no handler is attached.
 */
using System;

namespace EVVIVAN.util.events
{
    public class DataEventArgs<T>(T data) : EventArgs
    {
        public T Data { get; } = data;
    }
    public class DataCancelEventArgs<T>(T data) : DataEventArgs<T>(data)
    {
        public bool Cancel { get; set; }
    }
    public class DataHandledEventArgs<T>(T data) : DataEventArgs<T>(data)
    {
        public bool Handled { get; set; }
    }

    public static class EventHandlerExtensions
    {
        public static void Raise<T>(this EventHandler<T>? handler, object? sender, T value) where T : EventArgs
        {
            handler?.Invoke(sender, value);
        }
    }
}
