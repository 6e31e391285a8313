/*
 * Works as the bus side of a request/response exchange. The constructor subscribes Receive on the
 * named bus. Receive keeps one handler per item type name, creating it on first use and reusing it
 * for later requests. Each handler gets the whole request so it can answer for itself; this class
 * only answers when something throws.
 */
namespace GALVELIA.DataProvider.MassTransit
{
  using System;
  using System.Collections.Generic;
  using GALVELIA.Common;
  using GALVELIA.Simple;
  using global::MassTransit;

  /// <summary>
  /// Serves the requests on a bus: each goes to the DoReqest of its item type, which works on the
  /// connection given for the item type's collection. A request that fails is answered with the
  /// error.
  /// </summary>
  public class RequestMessageReceiver
  {
    public static LoggerDelegate Logger { get; set; } = Globals.DefaultLogger;

    private readonly Dictionary<string, CIP4ConnectionAttribute> _connections;

    private readonly Dictionary<string, IDoReqest> _doReqests = new Dictionary<string, IDoReqest>();

    public RequestMessageReceiver(string busId, Dictionary<string, CIP4ConnectionAttribute> connections)
    {
      // The same connections map is handed to every handler this receiver creates.
      _connections = connections;
      ServiceBus.Named(busId).Subscribe<RequestMessage>(Receive);
    }

    private void Receive(RequestMessage message)
    {
      try
      {
        // Type.GetType with true throws for an unknown name, so a bad ItemType goes to the error
        // answer and nothing is cached for it.
        if (!_doReqests.TryGetValue(message.ItemType, out IDoReqest doReqest))
          _doReqests.Add(message.ItemType, doReqest = (IDoReqest)Activator.CreateInstance(typeof(DoReqest<>).MakeGenericType(Type.GetType(message.ItemType, true)), _connections));

        // Any Operation other than these three falls through to DeleteCollection, not only
        // DeleteCollection itself.
        if (message.Operation == MinorEnum.SaveItems)
          doReqest.SaveItems(message.Values, message);
        else if (message.Operation == MinorEnum.PurgeItems)
          doReqest.PurgeItems(message.SelectionExpression, message);
        else if (message.Operation == MinorEnum.GetItems)
          doReqest.GetItems(message.SelectionExpression, message);
        else
          doReqest.DeleteCollection(message);
      }
      catch (Exception ex)
      {
        // The error is logged with the request's tag and the innermost exception's text.
        var error = new ResponseMessage { Status = MajorEnum.Error, MinorStatus = message.Operation, Message = "{0} failed: {1}", Paras = new List<object> { message.CorrelationTag, ex.GetBaseException().Message } };
        Logger(error.Status, error.MinorStatus, error.Message, error.Paras.ToArray());
        // The reply carries the request's correlation tag and ID so the caller can match it, and
        // holds the error message as the only entry of its Paras.
        CurrentMessage.Respond(new ResponseMessage { CorrelationTag = message.CorrelationTag, CorrelationId = message.CorrelationId, Status = error.Status, MinorStatus = error.MinorStatus, Message = error.Message, Paras = new List<object> { error } });
      }
    }
  }
}
