/*
 * Lets the bus keep subscriptions of every message type in one list.
 */
namespace LORDELIX.Messaging.Bus.Base
{
  public interface IMessageSubscription
  {
    bool HasMessages { get; }
  }
}
