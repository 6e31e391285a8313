/*
 * Shared codes for the GALVELIA.Common namespace: action usages, primitive value types, serializer
 * kinds, and a logging vocabulary of severity, detail code and caller response. Most enums declare
 * a base run of members and then aliases that reuse those values, so different spellings compare
 * equal and parsing any of them yields the same number. Because several names share one value,
 * turning a value back into text is not guaranteed to give the first-declared name. The logger
 * delegates carry a severity, a detail code, a message and its arguments.
 */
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
        ItemMapping,
        /// <summary>
        /// All four aliases equal None, so a stored Input usage cannot be told apart from no usage.
        /// </summary>
        none = None, NotUsed = None, Unknown = None, Input = None
    }

    public enum CIP4PrimitiveType
    {
        CIP4Unknown, CIP4String, CIP4Boolean, CIP4Integer, CIP4Float, CIP4Decimal, CIP4DateTime, CIP4Guid, CIP4Reference,
        Unknown = CIP4Unknown, String = CIP4String, Boolean = CIP4Boolean, boolean = CIP4Boolean,
        Integer = CIP4Integer, cip4Integer = CIP4Integer, @float = CIP4Float, Decimal = CIP4Decimal,
        @decimal = CIP4Decimal, DateTime = CIP4DateTime, dateTime = CIP4DateTime,
        /// <summary>
        /// Number is pinned to CIP4Reference + 1, which is 9, and ArithmeticExpression follows as
        /// 10; a member added after CIP4Reference on the first line would also get 9 and collide
        /// with Number.
        /// </summary>
        Number = CIP4Reference + 1, ArithmeticExpression
    }

    public enum SerializerKindEnum
    {
        Unknown, CIP4Xml, CIP4Json,
        Default = Unknown, None = Unknown, NONE = Unknown, NotDefined = Unknown, Uninitialized = Unknown,
        unknown = Unknown, UnknownSerializer = Unknown, _undefined = Unknown, ALL = Unknown,
        Xml = CIP4Xml, XMLSerializer = CIP4Xml, CIP4XmlSerializer = CIP4Xml, CIP4XMLSerializer21 = CIP4Xml,
        JSon = CIP4Json, Json = CIP4Json, Bson = CIP4Json,
        /// <summary>
        /// InMemory continues from the member just before it, Bson, which equals CIP4Json at 2, so
        /// InMemory is 3 and is the only value beyond the three base kinds.
        /// </summary>
        InMemory
    };

    /// <summary>
    /// The returned LoggerResponseEnum tells the caller whether to continue after logging.
    /// </summary>
    public delegate LoggerResponseEnum LoggerDelegate(MajorEnum status, MinorEnum minorStatus, string message, params object[] paras);
    /// <summary>
    /// Receives the logger being wrapped as its last argument.
    /// </summary>
    public delegate bool LoggerWrapperDelegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras, LoggerDelegate logger);

    /// <summary>
    /// keepGoing is 0, so a default response means continue.
    /// </summary>
    public enum LoggerResponseEnum
    {
        keepGoing, giveUp,
        LogSucceeded = keepGoing, Default = keepGoing, NoAction = keepGoing, None = keepGoing,
        NoResponse = keepGoing, OK = keepGoing, DoNothing = keepGoing,
        /// <summary>
        /// Every stop-style alias equals giveUp, 1, so a caller comparing against Abort also
        /// matches Stop, Break or Terminate.
        /// </summary>
        Abort = giveUp, abort = giveUp, Terminate = giveUp, Break = giveUp, Stop = giveUp
    };

    /// <summary>
    /// Lower numbers are more severe. Nothing is 0, so default(MajorEnum) matches no name.
    /// </summary>
    public enum MajorEnum
    {
        Error = 1,
        Warning = 2,
        Information = 3,
        Trace = 4,  // a record of action taken
        Noise = 5,    // a more granular record of action
        /// <summary>
        /// Fatal and error fold into Error at 1 and Debug folds into Noise at 5, so none of them
        /// has a level of its own.
        /// </summary>
        Fatal = Error, error = Error, Warn = Warning, Recoverable = Warning,
        Info = Information, Informational = Information, Debug = Noise,
        /// <summary>
        /// Status starts a new run at 6, so Progress through RulesEngine take 7 to 14; under the
        /// lower-is-more-severe order, a numeric threshold ranks all of them below Noise.
        /// </summary>
        Status = 6, Progress, Report, Others, Entry, Audit, DataProvider, Deprecated, RulesEngine
    };

    public enum MinorEnum
    {
        /// <summary>
        /// Generic is 0, so default(MinorEnum) reads as Generic, not as the later None or Unknown
        /// members, which hold distinct values of their own.
        /// </summary>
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
        /// <summary>
        /// From InitializingProvider at 21 onward every value is positional, so inserting or
        /// reordering a member anywhere below shifts all later codes.
        /// </summary>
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
        SaveDidNotHappen,
        /// <summary>
        /// ItemAdded, ItemsSaved and ItemUpdated here have values separate from ItemsAdded,
        /// ItemSaved and ItemsUpdated above, so near-identical spellings are not interchangeable.
        /// </summary>
        AccessKeySpace, Action, ActualDeleteItem, ActualGetItem, Args, BuildQuery, Cache, CalledInternal,
        Configuration, ConfigurationProblem, Conflict, Connect, ConnectionManagement, ConversionError,
        Create, CreateColumnFamily, CreateKeySpace, DataAccessTracing, DataModify, DataProvider,
        DataProviderInit, Debug, Delete, DeletedCount, DeleteItem, DeleteItemError, Detail, Empty, Enter,
        Failure, Get, GetCollection, GetItem, InconsistentConfigurationInformation, Init, Initialize,
        Initializing, InsufficientConfigurationInformation, Internal, InvalidConnectionType, InvalidData,
        InvalidDataProviderConnectionType, IOException, IsLinearSearch, ItemAdded, ItemsActuallyDeleted,
        ItemsSaved, ItemUpdateBySomeoneElse, ItemUpdated, ItemVersionConflict, LogicalError,
        MakeColumnFamily, MakeKeySpace, Minor, MissingData, MongoQuery, Network, NoAction, None, NotFound,
        Open, Others, Parameter, PurgeItem, Query, RetrieveColumnFamily, RetrieveKeySpace, Retry,
        RetryExceeded, rule_IncompatibleTypes, Save, SaveItem, ServerInit, Size, Start, Started, Success,
        Summary, SuspiciousCode, Terminate, UNDEFINED_TYPE, UnexpectedResultType, Unknown,
        UnrecognizedValue, Unspecified, UpdateItem, Validate, Validation, Verbose
    };
}
