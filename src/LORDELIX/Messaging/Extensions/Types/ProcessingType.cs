namespace LORDELIX.Messaging.Extensions.Types
{
  /// <summary>
  /// Specifies the type of processing of the messages.
  /// </summary>
  public enum ProcessingType
    {
        /// <summary>
        /// Specifies that the messages received will be processed in bulk using the configured update mode.
        /// </summary>
        Bulk = 10,

        /// <summary>
        /// Specifies that the messages received will be processed on demand when the message is received.
        /// </summary>
        OnDemand = 20
    }
}
