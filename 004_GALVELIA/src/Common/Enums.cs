namespace GALVELIA.Common
{
    /// <summary>
    /// None is 0, so an unset field reads as no usage.
    /// </summary>
    public enum ActionUsageEnum
    {
        None = 0,
        ItemValidation,
        ItemCreation,
        ItemConstruction,
        ItemSelection,
        ItemMapping
    }

    public enum CIP4PrimitiveType
    {
        CIP4Unknown, CIP4String, CIP4Boolean, CIP4Integer, CIP4Float, CIP4Decimal, CIP4DateTime, CIP4Guid, CIP4Reference
    }

    public enum SerializerKindEnum { Unknown, CIP4Xml, CIP4Json };

    /// <summary>
    /// The returned LoggerResponseEnum tells the caller whether to continue after logging.
    /// </summary>
    public delegate LoggerResponseEnum LoggerDelegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras);
    /// <summary>
    /// Receives the logger being wrapped as its last argument.
    /// </summary>
    public delegate bool LoggerWrapperDelegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras, LoggerDelegate logger);

    /// <summary>
    /// keepGoing is 0, so a default response means continue.
    /// </summary>
    public enum LoggerResponseEnum { keepGoing, giveUp };

    /// <summary>
    /// Lower numbers are more severe. Nothing is 0, so default(MajorEnum) matches no name.
    /// </summary>
    public enum MajorEnum
    {
        Error = 1,
        Warning = 2,
        Information = 3,
        Trace = 4,  // a record of action taken
        Noise = 5    // a more granular record of action
    };

    public enum MinorEnum
    {
        Generic, NoCollectionSpecified, DataProviderConnectionMissing, LoadedProvider,
        ErrorLoadingProvider, ExternalIDMustHaveAValue, CassandraError,
        ErrorDeletingCollection, DeleteCollection, FailOnLinearSearch, ErrorGettingItemsFromProvider,
        /// <summary>
        /// Numbering depends on order here: SaveItems is 12, UnexpectedConnectionType restarts at
        /// 13 and the run reaches DuplicateExternalID at 17, leaving 18 to 20 to the explicit
        /// members. Inserting a member before DuplicateParameterItems shifts the implicit values
        /// into collisions.
        /// </summary>
        PurgeItems, SaveItems, ItemsUpdated = 18, ItemsAdded = 19, UnexpectedConnectionType = 13, ItemDeleted,
        ItemSaved, NothingDeleted, DuplicateExternalID, DuplicateParameterItems = 20,
        InitializingProvider, ErrorPurgingItems, ErrorSavingItems, RetryAccessingDataStore,
        RetryCountExceeded, SuccessfulCacheFetch, MissingExternalIDAndPublishedID,
        UnexpectedDatabaseVersion, DataSourceNotReachable, UnrecognizedTypeInThisContext,
        CacheHit, S3GetItems, SoapExceptionOnGet, S3PurgeItems, S3SoapExceptionOnPurge, 
        S3SaveItems, S3SoapExceptionOnSave, S3PleaseTryAgain, S3InternalError, UnableToCreateS3Bucket, 
        TheRemoteServeReturnedAnError404NotFound, SerializationError, InsufficientInformationToBuildAConnection, 
        CannotFndSerializerType, CannotFndSerializerAssembly, CannotLoadSerializerAssembly, 
        CannotFindSerializerFunction, CannotFindDeSerializerFunction, ExpressionStructure,
        AssemblyPathDoesNotExist, ActionStart, GetItems, SpontaneousSerializer,
        UnsupportedXpathExpression, InvalidQuery, LoadingSerializer, StaleItemOnSave,
		CIP4HomeResetAttempt, SerializerBuildMutexTrace, AssemblyAddedToAssemblyCache, 
		CassandraKeySpaceDoesntExist, ColumnFamilyCreated, ColumnFamilyCreateFailed, 
		ExceptionCreatingColumnFamily, KeySpaceCreated, UnableToAcessKeySpaceAfterCreate, 
		ExceptionCreatingKeySpace, JsonParseError, ErrorResolvingBus, TimedOut,
        NoAvailableConnection, QueryText, InappropriateTypeForConnection,
        IncompleteSlice, InvalidSlice, GenericProvider, ItemsActuallyPurged,
        SaveDidNotHappen
    };
}
