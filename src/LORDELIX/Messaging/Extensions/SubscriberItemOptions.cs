/*
 * Flags the owning subscriber checks when its component is disabled, enabled or suspended.
 */
namespace LORDELIX.Messaging.Extensions
{
  public sealed class SubscriberItemOptions
	{
		public bool DisableOnDeactivate = true;
    public bool EnableOnActivate = true;
		public bool ClearMessagesOnDeactivate = true;
    public bool ClearMessagesOnSuspend = true;
	}
}
