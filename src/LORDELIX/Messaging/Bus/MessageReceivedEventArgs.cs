/*
 * Event data that gives handlers a received value and its key.
 */
using System;

namespace LORDELIX.Messaging.Bus
{
  public class MessageReceivedEventArgs<T> : EventArgs
  {
    public string MessageKey { get; set; }

    public T Message { get; set; }
  }
}
