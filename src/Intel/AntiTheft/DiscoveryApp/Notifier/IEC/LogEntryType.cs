namespace Intel.AntiTheft.DiscoveryApp.Notifier.IEC
{
    /// <summary>
    /// Undefined is 0, so default(LogEntryType) is Undefined.
    /// </summary>
    public enum LogEntryType { Undefined = 0, Error = 1, Informational = 2, ApplicationStarted = 3, ApplicationEnded = 4 }
}
