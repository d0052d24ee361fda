/*
 * Unity component that owns one SubscriberItem per message type and registers their subscriptions
 * with MessageBusManager. It drains queued messages from Update, LateUpdate or FixedUpdate
 * according to each item's UpdateInterval. Enabling, disabling and suspending the component toggle
 * each item's Active flag, and the item options decide whether queued messages are cleared as
 * well. On destroy every subscription is removed from the bus and the item table is emptied.
 */
using System;
using System.Collections.Generic;
using LORDELIX.Messaging.Bus;
using LORDELIX.Messaging.Extensions;
using LORDELIX.Messaging.Extensions.Types;
using UnityEngine;

public sealed class MessageBusSubscriber : MonoBehaviour
{
  /// <summary>
  /// Set by SuspendSubscriptions and cleared by EnableSubscriptions; OnEnable reads it so that
  /// re-enabling the component does not reactivate a suspended subscriber.
  /// </summary>
  internal bool Suspended = false;

  public bool IsSuspended
  {
    get { return Suspended; }
  }

  internal static MessageBusSubscriber CreateSubscriber(GameObject go)
  {
    return go.AddComponent<MessageBusSubscriber>();
  }

  public void ClearMessages<T>()
  {
    var item = GetSubscriberItem<T>(false);

    if (item == null)
      return;

    item.Subscription.ClearMessages();
  }

  public void EnableSubscriptions()
  {
    Suspended = false;

    foreach (var item in Subscriptions.Values)
    {
      item.Active = true;
    }
  }

  public void SuspendSubscriptions()
  {
    Suspended = true;

    foreach (var item in Subscriptions.Values)
    {
      item.Active = false;

      if (item.Options.ClearMessagesOnSuspend)
        item.ClearMessages();
    }
  }

  public void Subcribe<T>(string messageKey)
  {
    var item = GetSubscriberItem<T>(true);

    MessageBusManager.Subscribe(item.Subscription, messageKey);
  }

  public void Unsubscribe<T>(string messageKey)
  {
    var item = GetSubscriberItem<T>(false);

    if (item == null)
      return;

    MessageBusManager.Unsubscribe(item.Subscription, messageKey);
  }

  /// <summary>
  /// With destroySubscription false the item and its options stay in the table, so a later Subcribe
  /// of the same type reuses them.
  /// </summary>
  public void UnsubscribeFromAllKeys<T>(bool destroySubscription)
  {
    var item = GetSubscriberItem<T>(false);

    if (item == null)
      return;

    MessageBusManager.UnsubscribeFromAllKeys(item.Subscription);

    if (!destroySubscription)
      return;

    item.ClearMessages();

    if (Subscriptions.ContainsKey(item.Subscription.MessageType))
      Subscriptions.Remove(item.Subscription.MessageType);
  }

  public SubscriberItem<T> GetSubscriberItem<T>()
  {
    return GetSubscriberItem<T>(false);
  }

  /// <summary>
  /// Items are keyed by typeof(T), so all message keys subscribed for one type share a single item
  /// and queue.
  /// </summary>
  public SubscriberItem<T> GetSubscriberItem<T>(bool createIfNotExists)
  {
    Type t = typeof (T);

    SubscriberItem<T> result;

    if (!Subscriptions.ContainsKey(t))
    {
      if (!createIfNotExists)
        return null;

      result = new SubscriberItem<T>(this);
      Subscriptions.Add(t, result);
    }
    else
    {
      result = Subscriptions[t] as SubscriberItem<T>;
    }

    return result;
  }

  private void Update()
  {
    // Iterating over a copy lets handlers subscribe or fully unsubscribe during processing,
    // because changing the dictionary while enumerating it directly would throw.
    foreach (var item in new List<SubscriberItemBase>(Subscriptions.Values))
    {
      // Check the update interval type and invoke the Processing of the messages if the update interval is correct !
      if (item.UpdateInterval == UpdateInterval.Update)
        item.ProcessMessages(this);
    }
  }

  private void LateUpdate()
  {
    foreach (var item in new List<SubscriberItemBase>(Subscriptions.Values))
    {
      if (item.UpdateInterval == UpdateInterval.LateUpdate)
        item.ProcessMessages(this);
    }    
  }

  private void FixedUpdate()
  {
    foreach (var item in new List<SubscriberItemBase>(Subscriptions.Values))
    {
      if (item.UpdateInterval == UpdateInterval.FixedUpdate)
        item.ProcessMessages(this);
    }
  }

  /// <summary>
  /// Unity calls Reset in the editor when the component is added or reset; here it only clears
  /// pending messages and keeps the subscriptions.
  /// </summary>
  private void Reset()
  {
    foreach (var item in Subscriptions.Values)
    {
      if (item == null)
        continue;

      if (item.GetSubscriptionAsInterface().HasMessages)
        item.ClearMessages();
    }
  }

  private void OnDestroy()
  {
    foreach (var item in Subscriptions.Values)
    {
      MessageBusManager.UnsubscribeFromAllKeys(item.GetSubscriptionAsInterface());

      item.ClearMessages();
    }

    // Cleared after the loop, since clearing inside it would invalidate the enumeration.
    Subscriptions.Clear();
  }

  private void OnDisable()
  {
    foreach (var item in Subscriptions.Values)
    {
      if (item.Options.DisableOnDeactivate)
        item.Active = false;

      if (item.Options.ClearMessagesOnDeactivate)
        item.ClearMessages();
    }
  }

  private void OnEnable()
  {
    foreach (var item in Subscriptions.Values)
    {
      if (item.Options.EnableOnActivate)
        item.Active = !Suspended;
    }
  }

  internal Dictionary<Type, SubscriberItemBase> Subscriptions = new Dictionary<Type, SubscriberItemBase>();
}
