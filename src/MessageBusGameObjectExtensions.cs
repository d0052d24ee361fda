/*
 * Unity GameObject helpers that find or attach the MessageBusSubscriber component;
 * SubcribeToMessage goes through CreateSubscriber, so repeated calls on one object reuse a single
 * component.
 */
using UnityEngine;

public static class MessageBusGameObjectExtensions
{
  public static MessageBusSubscriber SubcribeToMessage<T>(this GameObject gameObject, string messageKey)
  {
    var subscriber = gameObject.CreateSubscriber();

    subscriber.Subcribe<T>(messageKey);

    return subscriber;
  }

  public static MessageBusSubscriber CreateSubscriber(this GameObject gameObject)
  {
    var subscriber = gameObject.GetComponent<MessageBusSubscriber>();

    if (subscriber == null)
      subscriber = gameObject.AddComponent<MessageBusSubscriber>();

    return subscriber;
  }

  /// <summary>
  /// Returns null when the object has no subscriber component, and adds nothing.
  /// </summary>
  public static MessageBusSubscriber GetSubscriber(this GameObject gameObject)
  {
    return gameObject.GetComponent<MessageBusSubscriber>();
  }
}
