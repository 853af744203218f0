namespace Service.Logging
{
    /// <summary>
    /// How much an RP1210 driver writes to its debug log file (the DebugLevel of its INI); each
    /// level adds to the one before it.
    /// </summary>
    public enum DebugLevel
    {
        None = 0,
        ConnectDisconnectAndErrors = 1,
        SendCommands = 2,
        SentMessages = 3,
        ReceivedMessages = 4
    }
}
