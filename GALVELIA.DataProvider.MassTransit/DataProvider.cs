/*
 * Forwards each data-provider operation as a RequestMessage published on a named service bus, then
 * blocks until the first reply arrives or the timeout passes. Every public operation goes through
 * Send. Send tags the request with the operation, the collection name and a fresh Guid, and
 * publishes it with a callback that completes a TaskCompletionSource. Warnings and errors carried
 * in the reply are passed on to the caller's logger. GetItems returns everything in one answer and
 * marks the cursor so that later pages come back empty.
 */
namespace GALVELIA.DataProvider.MassTransit
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using GALVELIA.Common;
  using GALVELIA.Simple;
  using global::MassTransit;

  /// <summary>
  /// The client side: sends each request for a collection on the bus named by the connection's
  /// BusId to the RequestMessageReceiver there, and waits TimeOutInMilliSecs for its answer.
  /// </summary>
  public class DataProvider : GALVELIA.Simple.DataProvider, IDataProvider
  {
    /// <summary>
    /// The cursor's Marker once the one answer holding every item is handed out.
    /// </summary>
    private const string EndMarker = "<the end>";

    private readonly CIP4MassTransitConnectionAttribute _connection;

    public DataProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
      : base(dataProviderConnection)
    {
      // The cast throws InvalidCastException for any other connection type.
      _connection = (CIP4MassTransitConnectionAttribute)dataProviderConnection;
    }

    public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
    {
      Send(MinorEnum.DeleteCollection, collection, null, null, logger);
    }

    public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
    {
      if (cursor.Marker == EndMarker)
        return new List<object>();
      // The marker is set before sending, so paging ends even after a timeout. The first call
      // returns the items or an empty list, and every later call on that cursor returns empty.
      cursor.Marker = EndMarker;
      return Send(MinorEnum.GetItems, collection, selectionExpression, null, cursor.Logger)?.Values ?? new List<object>();
    }

    public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
    {
      // External IDs travel as strings.
      Send(MinorEnum.PurgeItems, collection, null, externalIDs.Select(id => (object)id.ToString()).ToList(), getSerializer(SerializerKind).Logger);
    }

    public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
    {
      Send(MinorEnum.SaveItems, collection, null, items.ToList(), getSerializer(SerializerKind).Logger);
    }

    public void Terminate(LoggerDelegate logger)
    {
    }

    /// <summary>
    /// Logs the warnings and errors of the answer; null when none came in time.
    /// </summary>
    private ResponseMessage Send(MinorEnum operation, CollectionType collection, IBooleanValue selectionExpression, List<object> values, LoggerDelegate logger)
    {
      var request = new RequestMessage { CorrelationTag = operation + " " + collection.Name, CorrelationId = Guid.NewGuid(), Operation = operation, ItemType = collection.CollectionCompoundType.AssemblyQualifiedName, SelectionExpression = selectionExpression, Values = values };
      var answer = new TaskCompletionSource<object>();
      // TrySetResult lets the first reply win, and later replies are ignored instead of throwing.
      ServiceBus.Named(_connection.BusId).Publish(request, reply => answer.TrySetResult(reply));

      // Blocks the calling thread for up to TimeOutInMilliSecs.
      if (!answer.Task.Wait(_connection.TimeOutInMilliSecs))
      {
        LoggerWrapper(MajorEnum.Error, MinorEnum.TimedOut, "No answer to {0} on bus {1} within {2} ms", new object[] { request.CorrelationTag, _connection.BusId, _connection.TimeOutInMilliSecs }, logger);
        return null;
      }

      var response = (ResponseMessage)answer.Task.Result;
      // The foreach casts each Paras entry to ResponseMessage and throws on any other type.
      foreach (ResponseMessage problem in response.Paras)
        LoggerWrapper(problem.Status, problem.MinorStatus, problem.Message, problem.Paras.ToArray(), logger);
      return response;
    }
  }
}
