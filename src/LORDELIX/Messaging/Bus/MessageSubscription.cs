/*
 * Holds one receiver's end of the bus for values of type T. When the bus calls ReceiveMessage, the
 * value is dropped while the subscription is inactive, passed straight to handlers if any are
 * attached, or otherwise queued with its key for GetNextMessage to read later.
 */
using System;
using System.Collections.Generic;
using LORDELIX.Messaging.Bus.Base;

namespace LORDELIX.Messaging.Bus
{
  public class MessageSubscription<T> : IMessageSubscription
  {
    private readonly Queue<Message<T>> _messages = new Queue<Message<T>>();

    private bool _active = true;

    /// <summary>
    /// An inactive subscription drops what arrives.
    /// </summary>
    public bool Active
    {
      get { return _active; }
      set { _active = value; }
    }

    public Type MessageType
    {
      get { return typeof (T); }
    }

    public bool HasMessages
    {
      get { return _messages.Count > 0; }
    }

    public void ClearMessages()
    {
      _messages.Clear();
    }

    /// <summary>
    /// Queue.Dequeue throws on an empty queue, so check HasMessages first.
    /// </summary>
    public Message<T> GetNextMessage()
    {
      return _messages.Dequeue();
    }

    public delegate void MessageReceivedEventHandler(MessageSubscription<T> s, MessageReceivedEventArgs<T> args);

    /// <summary>
    /// While a handler is attached, messages go to the handlers as they arrive and are not queued.
    /// </summary>
    public event MessageReceivedEventHandler OnMessageReceived;

    internal void ReceiveMessage(string messageKey, T message)
    {
      // Changing Active does not touch messages already queued.
      if (!_active)
        return;

      if (OnMessageReceived != null)
      {
        var args = new MessageReceivedEventArgs<T>
          {
            MessageKey = messageKey,
            Message = message
          };

        OnMessageReceived(this, args);
        return;
      }

      // Messages queued before a handler was attached stay queued until they are read or cleared.
      _messages.Enqueue(new Message<T> { MessageKey = messageKey, MessageObject = message });
    }
  }
}
