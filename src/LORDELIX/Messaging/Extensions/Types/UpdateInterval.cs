namespace LORDELIX.Messaging.Extensions.Types
{
  /// <summary>
  /// Specifies the update interval of the messages. 
  /// This applies only when the processing type is set to Bulk mode.
  /// </summary>
  public enum UpdateInterval
    {
      /// <summary>
      /// Specifies that the messages will be processed at every FixedUpdate() call.
      /// </summary>
      FixedUpdate = 10,

      /// <summary>
      /// Specifies that the messages will be processed at every LateUpdate() call.
      /// </summary>
      LateUpdate = 20,

      /// <summary>
      /// Specifies that the messages will be processed at every Update() call.
      /// </summary>
      Update = 30
    }
}
