namespace TALDAREN.Socket.Core.DelegateCollection
{
    public delegate void WriteLogHandler(string msg);

    public delegate void InitClientIDHandler(uint id);

    public delegate void UpdateConnectStatusHandler(bool isConnected);

    public delegate void UpdateProgressBarHandler(int value);

    public delegate void UpdateBindStateHandler(bool isBind);
}
