// Plays the engine's part: makes a game object, subscribes it, publishes each argument and runs one
// frame, in which the subscriber prints what it received.
using System;
using LORDELIX.Messaging.Bus;
using UnityEngine;

public static class Program
{
  public static void Main(string[] args)
  {
    var gameObject = new GameObject();
    var subscriber = gameObject.SubcribeToMessage<string>("chat");

    subscriber.GetSubscriberItem<string>().OnMessagesReceived += (s, e) => Console.WriteLine(e.MessageKey + ": " + e.Message);

    foreach (var arg in args)
      MessageBusManager.Publish("chat", arg);

    gameObject.SendMessage("Update");
  }
}
