namespace Lorvevo.Events
{
    // Passé en int dans l'intent des notifications
    public enum NotificationType
    {
        /// <summary>
        /// Members take values 0, 1, 2, 3 in declaration order, so inserting or reordering them
        /// changes what a stored int means.
        /// </summary>
        Transfer,
        Sync,
        Info,
        PushReceived
    }
}
