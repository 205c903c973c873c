/*
 * Event data carrying a NotificationType that is set once by the constructor; the private setter
 * keeps it read-only for handlers.
 */
using System;

namespace Lorvevo.Events
{
	public class NotificationEventArgs : EventArgs
	{
		#region props
		public NotificationType NotificationType { get; private set; }
		#endregion

		#region constructor
		public NotificationEventArgs(NotificationType notificationType)
		{
			NotificationType = notificationType;
		}
		#endregion
	}
}
