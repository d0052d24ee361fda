/*
 * Routes published values by string key to the subscriptions registered under that key, using one
 * static table that all callers share. Subscribe adds entries, the two unsubscribe methods remove
 * them, and Publish hands each value only to subscriptions of the value's exact type.
 */
using System.Collections.Generic;
using LORDELIX.Messaging.Bus.Base;

namespace LORDELIX.Messaging.Bus
{
  /// <summary>
  /// Static, as Unity runs scripts on one thread.
  /// </summary>
  public static class MessageBusManager
  {
    /// <summary>
    /// Maps each key to its subscriptions in the order they subscribed; a key's list stays in the
    /// table, possibly empty, after its last removal.
    /// </summary>
    private static readonly Dictionary<string, List<IMessageSubscription>> _subscriptions =
      new Dictionary<string, List<IMessageSubscription>>();

    public static void Subscribe(IMessageSubscription subscription, string messageKey)
    {
      List<IMessageSubscription> subscriptions;

      if (!_subscriptions.TryGetValue(messageKey, out subscriptions))
      {
        subscriptions = new List<IMessageSubscription>();
        _subscriptions.Add(messageKey, subscriptions);
      }

      // Subscribing the same subscription under a key again is ignored, so it still gets each
      // message once.
      if (!subscriptions.Contains(subscription))
        subscriptions.Add(subscription);
    }

    public static void Unsubscribe(IMessageSubscription subscription, string messageKey)
    {
      List<IMessageSubscription> subscriptions;

      if (_subscriptions.TryGetValue(messageKey, out subscriptions))
        subscriptions.Remove(subscription);
    }

    public static void UnsubscribeFromAllKeys(IMessageSubscription subscription)
    {
      foreach (var subscriptions in _subscriptions.Values)
        subscriptions.Remove(subscription);
    }

    public static void Publish<T>(string messageKey, T message)
    {
      List<IMessageSubscription> subscriptions;

      if (!_subscriptions.TryGetValue(messageKey, out subscriptions))
        return;

      // Delivers over a copy, so a handler may unsubscribe or destroy its subscriber meanwhile; one
      // removed that way gets nothing more.
      foreach (var subscription in subscriptions.ToArray())
      {
        // Generic classes are invariant, so Publish("k", "m") infers T as string and a
        // MessageSubscription<object> on "k" receives nothing.
        var typed = subscription as MessageSubscription<T>;

        if (typed != null && subscriptions.Contains(subscription))
          typed.ReceiveMessage(messageKey, message);
      }
    }
  }
}
