/*
 * Holds the per-message-type settings that MessageBusSubscriber reads when driving an item: which
 * update callback drains it, the activation and clearing options, and the owning subscriber. The
 * abstract members let the subscriber activate, clear and drain items without knowing their
 * message type.
 */
using LORDELIX.Messaging.Bus.Base;
using LORDELIX.Messaging.Extensions.Types;

namespace LORDELIX.Messaging.Extensions
{
  public abstract class SubscriberItemBase
  {
    private readonly SubscriberItemOptions _options = new SubscriberItemOptions();

    private UpdateInterval _updateInterval = UpdateInterval.Update;

    public UpdateInterval UpdateInterval
    {
      get { return _updateInterval; }
      set { _updateInterval = value; }
    }

    public SubscriberItemOptions Options
    {
      get { return _options; }
    }

    internal MessageBusSubscriber Subscriber { get; set; }

    /// <summary>
    /// The private constructor makes derived items supply their owning subscriber.
    /// </summary>
    private SubscriberItemBase() { }

    protected SubscriberItemBase(MessageBusSubscriber subscriber)
    {
      Subscriber = subscriber;
    }

    public abstract ProcessingType ProcessingType { get; set; }

    public abstract bool Active { get; set; }

    public abstract void ClearMessages();

    protected internal abstract void ProcessMessages(MessageBusSubscriber subscriber);

    protected internal abstract IMessageSubscription GetSubscriptionAsInterface();
  }
}
