/*
 * Checks the subscriber component and the bus by publishing values and driving frames through
 * SendMessage on a GameObject. The bus is static and shared by every test, so each test uses its
 * own keys and parallel runs are turned off. xUnit creates a new class instance for each test, so
 * the two recording lists start empty every time.
 */
using System.Collections.Generic;
using LORDELIX.Messaging.Bus;
using LORDELIX.Messaging.Extensions;
using LORDELIX.Messaging.Extensions.Types;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MessageBusSubscriberTests
{
  /// <summary>
  /// Holds "key:message" strings in the order handlers ran.
  /// </summary>
  private readonly List<string> _received = new List<string>();

  /// <summary>
  /// Holds the sender of each recorded call, in step with _received; a test may expect the
  /// subscriber itself or null.
  /// </summary>
  private readonly List<MessageBusSubscriber> _senders = new List<MessageBusSubscriber>();

  /// <summary>
  /// Call this only after type T is subscribed: the component-lookup test shows GetSubscriberItem
  /// returning null for a type that has no item yet.
  /// </summary>
  private SubscriberItem<T> Listen<T>(MessageBusSubscriber subscriber)
  {
    var item = subscriber.GetSubscriberItem<T>();

    item.OnMessagesReceived += (s, args) =>
      {
        _received.Add(args.MessageKey + ":" + args.Message);
        _senders.Add(s);
      };

    return item;
  }

  [Fact]
  public void SubscribingReusesTheOneComponentWithOneItemPerType()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job1.a");
    // A second SubcribeToMessage on the same GameObject returns the same component, so one Listen
    // per type covers both keys.
    Assert.Same(subscriber, go.SubcribeToMessage<string>("job1.b"));
    subscriber.Subcribe<int>("job1.a");
    Listen<string>(subscriber);
    Listen<int>(subscriber);

    MessageBusManager.Publish("job1.a", "x");
    MessageBusManager.Publish("job1.b", "y");
    MessageBusManager.Publish("job1.a", 1);
    go.SendMessage("Update");

    // Both string messages come before the int one, even though the int was published before the
    // frame ran.
    Assert.Equal(new[] { "job1.a:x", "job1.b:y", "job1.a:1" }, _received);
  }

  [Fact]
  public void BulkMessagesWaitForTheFrameAndArriveInOrderWithTheOwner()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job2");
    // This handler subscribes a new type while the frame is draining, and draining must carry on.
    Listen<string>(subscriber).OnMessagesReceived += (s, args) => s.Subcribe<int>("job2");

    MessageBusManager.Publish("job2", "first");
    MessageBusManager.Publish("job2", "second");
    // Nothing arrives before the frame, so by default messages wait in the queue.
    Assert.Empty(_received);
    go.SendMessage("Update");

    Assert.Equal(new[] { "job2:first", "job2:second" }, _received);
    Assert.All(_senders, s => Assert.Same(subscriber, s));
  }

  [Fact]
  public void OnDemandDeliversOnArrivalOnceAndBulkQueuesAgain()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job3");
    var item = Listen<string>(subscriber);

    item.ProcessingType = ProcessingType.OnDemand;
    // Setting OnDemand a second time must not make one message arrive twice.
    item.ProcessingType = ProcessingType.OnDemand;
    MessageBusManager.Publish("job3", "now");
    Assert.Equal(new[] { "job3:now" }, _received);
    Assert.Same(subscriber, _senders[0]);

    item.ProcessingType = ProcessingType.Bulk;
    MessageBusManager.Publish("job3", "later");
    // After switching back to Bulk, "later" waits for the next Update.
    Assert.Single(_received);
    go.SendMessage("Update");
    Assert.Equal(new[] { "job3:now", "job3:later" }, _received);
  }

  [Fact]
  public void ProcessMessagesDrainsTheQueueWithNoSubscriber()
  {
    var item = Listen<string>(new GameObject().SubcribeToMessage<string>("job4"));

    MessageBusManager.Publish("job4", "m");
    item.ProcessMessages();

    Assert.Equal(new[] { "job4:m" }, _received);
    // When ProcessMessages is called directly, handlers get null as the sender.
    Assert.Null(_senders[0]);
  }

  [Fact]
  public void UnsubscribingOneKeyKeepsTheOthers()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job5.a");
    subscriber.Subcribe<string>("job5.b");
    Listen<string>(subscriber);

    subscriber.Unsubscribe<string>("job5.a");
    // The type does not match, so "job5.b" keeps its string subscription.
    subscriber.Unsubscribe<int>("job5.b");
    MessageBusManager.Publish("job5.a", "gone");
    MessageBusManager.Publish("job5.b", "kept");
    go.SendMessage("Update");

    Assert.Equal(new[] { "job5.b:kept" }, _received);
  }

  [Fact]
  public void UnsubscribingFromAllKeysStopsDeliveryAndMayDropTheItem()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job6.a");
    subscriber.Subcribe<string>("job6.b");
    var item = Listen<string>(subscriber);

    MessageBusManager.Publish("job6.a", "queued");
    // With false, the message already queued survives and arrives at the next Update, while new
    // messages on both keys are dropped.
    subscriber.UnsubscribeFromAllKeys<string>(false);
    MessageBusManager.Publish("job6.a", "x");
    MessageBusManager.Publish("job6.b", "y");
    go.SendMessage("Update");
    Assert.Equal(new[] { "job6.a:queued" }, _received);

    subscriber.Subcribe<string>("job6.a");
    MessageBusManager.Publish("job6.a", "cleared");
    // With true, the queued "cleared" is thrown away and the item is removed, though the test
    // still holds a reference to it.
    subscriber.UnsubscribeFromAllKeys<string>(true);
    item.ProcessMessages();
    Assert.Single(_received);
    Assert.Null(subscriber.GetSubscriberItem<string>());
  }

  [Fact]
  public void SuspendingStopsAndClearsEveryItemAndEnablingResumes()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job7");
    subscriber.Subcribe<int>("job7");
    Listen<string>(subscriber);
    Listen<int>(subscriber);

    MessageBusManager.Publish("job7", "queued");
    // Suspending clears "queued" and drops what arrives for both types until EnableSubscriptions.
    subscriber.SuspendSubscriptions();
    Assert.True(subscriber.IsSuspended);
    MessageBusManager.Publish("job7", "suspended");
    MessageBusManager.Publish("job7", 1);
    go.SendMessage("Update");
    Assert.Empty(_received);

    subscriber.EnableSubscriptions();
    Assert.False(subscriber.IsSuspended);
    MessageBusManager.Publish("job7", "resumed");
    MessageBusManager.Publish("job7", 2);
    go.SendMessage("Update");
    Assert.Equal(new[] { "job7:resumed", "job7:2" }, _received);
  }

  [Fact]
  public void ClearMessagesDropsOnlyThatTypesQueue()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job8");
    subscriber.Subcribe<int>("job8");
    Listen<string>(subscriber);
    Listen<int>(subscriber);

    MessageBusManager.Publish("job8", "dropped");
    MessageBusManager.Publish("job8", 1);
    // Only the string queue is emptied, and the int message still arrives.
    subscriber.ClearMessages<string>();
    go.SendMessage("Update");

    Assert.Equal(new[] { "job8:1" }, _received);
  }

  [Fact]
  public void TheEngineLifecycleDeactivatesReactivatesClearsAndReleases()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("job9");
    var item = Listen<string>(subscriber);

    MessageBusManager.Publish("job9", "before disable");
    // By default OnDisable clears "before disable" and drops "while disabled". Reset then clears
    // "before reset", so only "enabled" reaches the frame.
    go.SendMessage("OnDisable");
    MessageBusManager.Publish("job9", "while disabled");
    go.SendMessage("OnEnable");
    MessageBusManager.Publish("job9", "before reset");
    go.SendMessage("Reset");
    MessageBusManager.Publish("job9", "enabled");
    go.SendMessage("Update");
    Assert.Equal(new[] { "job9:enabled" }, _received);

    // After OnDestroy the item is gone and later messages reach no handler.
    go.SendMessage("OnDestroy");
    Assert.Null(subscriber.GetSubscriberItem<string>());
    MessageBusManager.Publish("job9", "destroyed");
    item.ProcessMessages();
    Assert.Single(_received);
  }

  [Fact]
  public void TheComponentAndItemsAreFoundOrCreated()
  {
    var go = new GameObject();
    Assert.Null(go.GetSubscriber());

    var subscriber = go.CreateSubscriber();
    // CreateSubscriber returns the existing component instead of adding a second one.
    Assert.Same(subscriber, go.CreateSubscriber());
    Assert.Same(subscriber, go.GetSubscriber());

    Assert.Null(subscriber.GetSubscriberItem<string>());
    // Passing true creates the missing item, and later lookups return that same one.
    var item = subscriber.GetSubscriberItem<string>(true);
    Assert.Same(item, subscriber.GetSubscriberItem<string>());
  }

  [Fact]
  public void PublishReachesEveryActiveSubscriptionOfTheTypeOnTheKeyAndNothingElse()
  {
    var first = new MessageSubscription<string>();
    var second = new MessageSubscription<string>();
    var inactive = new MessageSubscription<string> { Active = false };
    var otherType = new MessageSubscription<object>();
    var otherKey = new MessageSubscription<string>();
    MessageBusManager.Subscribe(first, "job11");
    // Subscribing twice still gives one message: after one GetNextMessage the queue is empty.
    MessageBusManager.Subscribe(first, "job11");
    MessageBusManager.Subscribe(second, "job11");
    MessageBusManager.Subscribe(inactive, "job11");
    MessageBusManager.Subscribe(otherType, "job11");
    MessageBusManager.Subscribe(otherKey, "job11.other");

    MessageBusManager.Publish("job11", "m");
    // Publishing to a key with no list returns quietly.
    MessageBusManager.Publish("job11.nobody", "m");

    Assert.Equal("job11", first.GetNextMessage().MessageKey);
    Assert.False(first.HasMessages);
    Assert.Equal("m", second.GetNextMessage().MessageObject);
    Assert.False(inactive.HasMessages);
    Assert.False(otherType.HasMessages);
    Assert.False(otherKey.HasMessages);
  }

  [Fact]
  public void AHandlerMayUnsubscribeOrDestroyDuringDelivery()
  {
    var a = new GameObject().SubcribeToMessage<string>("delivery");
    var b = new GameObject();
    var c = new GameObject().SubcribeToMessage<string>("delivery");
    var itemA = Listen<string>(a);
    Listen<string>(b.SubcribeToMessage<string>("delivery")).ProcessingType = ProcessingType.OnDemand;
    Listen<string>(c).ProcessingType = ProcessingType.OnDemand;
    itemA.ProcessingType = ProcessingType.OnDemand;
    // Trace: while "once" is delivered, a records it, unsubscribes itself and destroys b, so b
    // gets neither message. c gets both, which gives the senders a, c, c.
    itemA.OnMessagesReceived += (s, args) =>
      {
        s.Unsubscribe<string>("delivery");
        b.SendMessage("OnDestroy");
      };

    MessageBusManager.Publish("delivery", "once");
    MessageBusManager.Publish("delivery", "twice");

    Assert.Equal(new[] { a, c, c }, _senders);
    Assert.Equal(new[] { "delivery:once", "delivery:once", "delivery:twice" }, _received);
  }

  [Fact]
  public void EachItemIsDrainedOnlyByTheCallbackOfItsUpdateInterval()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("interval");
    subscriber.Subcribe<int>("interval");
    Listen<string>(subscriber).UpdateInterval = UpdateInterval.LateUpdate;
    Listen<int>(subscriber).UpdateInterval = UpdateInterval.FixedUpdate;

    MessageBusManager.Publish("interval", "late");
    MessageBusManager.Publish("interval", 1);
    go.SendMessage("Update");
    // An Update frame drains neither item, because each waits for the callback of its own
    // interval.
    Assert.Empty(_received);
    go.SendMessage("LateUpdate");
    Assert.Equal(new[] { "interval:late" }, _received);
    go.SendMessage("FixedUpdate");
    Assert.Equal(new[] { "interval:late", "interval:1" }, _received);
  }

  [Fact]
  public void SuspensionKeepsTheQueueWhenAskedAndOutlastsOnEnable()
  {
    var go = new GameObject();
    var subscriber = go.SubcribeToMessage<string>("suspend");
    var item = Listen<string>(subscriber);
    // With this off, suspending keeps "kept" queued.
    item.Options.ClearMessagesOnSuspend = false;

    MessageBusManager.Publish("suspend", "kept");
    subscriber.SuspendSubscriptions();
    // OnEnable does not lift a suspension, so "dropped" is still refused.
    go.SendMessage("OnEnable");
    MessageBusManager.Publish("suspend", "dropped");
    subscriber.EnableSubscriptions();
    go.SendMessage("Update");

    Assert.Equal(new[] { "suspend:kept" }, _received);
  }

  [Fact]
  public void DeactivateOptionsSetFalseLeaveTheItemAsItWas()
  {
    var go = new GameObject();
    var item = Listen<string>(go.SubcribeToMessage<string>("options"));
    item.Options.DisableOnDeactivate = false;
    item.Options.ClearMessagesOnDeactivate = false;

    MessageBusManager.Publish("options", "queued");
    go.SendMessage("OnDisable");
    MessageBusManager.Publish("options", "while disabled");
    go.SendMessage("Update");
    // With both options false, OnDisable neither clears the queue nor stops delivery.
    Assert.Equal(new[] { "options:queued", "options:while disabled" }, _received);

    item.Options.DisableOnDeactivate = true;
    // With EnableOnActivate off, OnEnable does not re-enable the item, so "still disabled" never
    // arrives.
    item.Options.EnableOnActivate = false;
    go.SendMessage("OnDisable");
    go.SendMessage("OnEnable");
    MessageBusManager.Publish("options", "still disabled");
    go.SendMessage("Update");
    Assert.Equal(2, _received.Count);
  }
}
