namespace System.Data.OscarClient
{
    /// <summary>
    /// The connection string keywords. The member name in upper case is the canonical key under
    /// which a value is stored and emitted (see <see cref="OscarConnectionStringBuilder"/>), so a
    /// member must not be renamed.
    /// </summary>
    public enum Keywords
    {
        Host,
        Port,
        Database,
        UserName,
        Password,
        SSL,
        SSLMode,
        Encoding,
        Timeout,
        DefaultSchemas,
        Pooling,
        ConnectionLifeTime,
        MinPoolSize,
        MaxPoolSize,
        StmtRollback,
        ProtocolType,
        NewSendString,
        SyncNotification,
        CommandTimeout,
        Enlist,
        PreloadReader,
        UseExtendedTypes,
        IntegratedSecurity,
        LobPrefetchSize,
        SpecialFunctionCast,
        DiagnosisEnabled,
        Distributed,
        FetchSize,
        UseObsoleteProtocol,
        UseObsoleteAnonymousBlock,
        LogLevel,
        LogDirectoryPath,
        LogFileName,
        LogFileExtensionName,
        LogFileMaxSize,
        Keepalived,
        KeepaliveInterval,
        KeepaliveWait,
        BatchBufferSize,
        ExecuteBatchSize,
        NetworkDataByString,
        DecimalDataByString,
        PrepareCacheSize,
        PrepareExecuteQuery,
        WaitSyncRead,
        ThreadSyncRead,
        SlaveDelayInterval,
        MasterLoadRate,
        RequiredSyncRedo,
        TransactionStrategy,
        AuthenticationMethod,
        IgnoreArg
    }
}
