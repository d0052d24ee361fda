/*
 * Wraps one typed MessageSubscription for a MessageBusSubscriber and hands its messages to
 * OnMessagesReceived handlers. In Bulk mode the owning subscriber calls ProcessMessages from the
 * Unity callback chosen by UpdateInterval, and the loop takes queued messages one at a time. In
 * OnDemand mode the item also hooks the subscription's OnMessageReceived event and forwards each
 * message as it arrives. Active and ClearMessages pass straight through to the subscription.
 */
using LORDELIX.Messaging.Bus;
using LORDELIX.Messaging.Bus.Base;
using LORDELIX.Messaging.Extensions.Types;

namespace LORDELIX.Messaging.Extensions
{
  public class SubscriberItem<T> : SubscriberItemBase
  {
    private readonly MessageSubscription<T> _subscription = new MessageSubscription<T>();

    private ProcessingType _processingType = ProcessingType.Bulk;

    public MessageSubscription<T> Subscription
    {
      get { return _subscription; }
    }

    protected internal SubscriberItem(MessageBusSubscriber subscriber)
      : base(subscriber)
    {
    }

    public sealed override ProcessingType ProcessingType
    {
      get { return _processingType; }
      // Removing the handler before adding it keeps at most one ProcessMessageOnDemand attached,
      // so setting OnDemand twice does not deliver each message twice.
      set
      {
        if (value == ProcessingType.Bulk)
        {
          Subscription.OnMessageReceived -= ProcessMessageOnDemand;
        }
        else
        {
          Subscription.OnMessageReceived -= ProcessMessageOnDemand;
          Subscription.OnMessageReceived += ProcessMessageOnDemand;
        }

        _processingType = value;

      }
    }

    public sealed override bool Active
    {
      get { return Subscription.Active; }
      set { Subscription.Active = value; }
    }

    public sealed override void ClearMessages()
    {
      Subscription.ClearMessages();
    }

    protected internal sealed override void ProcessMessages(MessageBusSubscriber subscriber)
    {
      while (Subscription.HasMessages)
      {
        var message = _subscription.GetNextMessage();

        if (OnMessagesReceived != null)
        {

          var args = new MessageReceivedEventArgs<T>
            {
              MessageKey = message.MessageKey,
              Message = message.MessageObject
            };

          OnMessagesReceived(subscriber, args);
        }
      }
    }

    protected internal sealed override IMessageSubscription GetSubscriptionAsInterface()
    {
      return _subscription;
    }

    /// <summary>
    /// Handlers receive null as the sender when processing is triggered this way, while the update
    /// callbacks pass the owning subscriber.
    /// </summary>
    public virtual void ProcessMessages()
    {
      ProcessMessages(null);
    }

    public delegate void MessageReceivedEventHandler(MessageBusSubscriber s, MessageReceivedEventArgs<T> args);

    public event MessageReceivedEventHandler OnMessagesReceived;

    private void ProcessMessageOnDemand(MessageSubscription<T> s, MessageReceivedEventArgs<T> args)
    {
      if (OnMessagesReceived != null)
      {
        OnMessagesReceived(Subscriber, args);
      }
    }
  }
}
