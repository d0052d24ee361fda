/*
 * Pairs a queued value with the key it was published under.
 */
namespace LORDELIX.Messaging.Bus
{
  public class Message<T>
  {
    public string MessageKey { get; set; }

    public T MessageObject { get; set; }
  }
}
