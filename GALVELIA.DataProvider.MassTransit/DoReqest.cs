namespace GALVELIA.DataProvider.MassTransit
{
  //In order to send generic list bodys they need to be objects and so you can not have them <T> as that creates a typed xpath selected list and results in a generic
  // IXmlSerializable object as the body
  //This class converts to and from <T> to and from plain objects
  using System.Collections.Generic;
  using System.Linq;
  using GALVELIA.Common;
  using GALVELIA.Item;
  using GALVELIA.Simple;
  using global::MassTransit;

  public interface IDoReqest
  {
    void SaveItems(List<object> items, RequestMessage message);

    void PurgeItems(IBooleanValue selectionExpression, RequestMessage message);

    void GetItems(IBooleanValue selectionExpression, RequestMessage message);

    void DeleteCollection(RequestMessage message);
  }

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member '{name}'

  /// <summary>
  /// Bridges untyped bus messages to the typed store for one item type T, converting object lists
  /// to and from T.
  /// </summary>
  public class DoReqest<T> : IDoReqest where T : class
  {
    private readonly StrongWrapper<T> _wrapper;

    public DoReqest(Dictionary<string, CIP4ConnectionAttribute> connections)
    {
      var attrib = CIP4ItemAttribute.GetAttribute(typeof(T));

      // Collection name resolution order: the Collection attribute, then ActualName, then the CLR
      // type name, so an item type with neither set is looked up under its class name.
      string collectionName = string.IsNullOrEmpty(attrib.Collection) ? string.IsNullOrEmpty(attrib.ActualName) ? typeof(T).Name : attrib.ActualName : attrib.Collection;

      if (connections.ContainsKey(collectionName))
      {
        _wrapper = new StrongWrapper<T>(connections[collectionName], RequestMessageReceiver.Logger);
      }
      else
      {
        // With no store configured for the collection, the wrapper is still built so the receiver
        // keeps running; the failure only shows up in the log.
        _wrapper = new StrongWrapper<T>(RequestMessageReceiver.Logger);
        RequestMessageReceiver.Logger(MajorEnum.Error, MinorEnum.Parameter, "There is no connection available for the {0} collection of type {1}", collectionName, typeof(T).Name);
      }
    }

    public void SaveItems(List<object> items, RequestMessage message)
    {
      var responses = new List<object>();
      var worstCase = MajorEnum.Information;

      // Collects every wrapper log call so the reply to the sender can carry warnings and errors
      // raised during the operation.
      LoggerDelegate logback = (status, minorStatus, statusMessage, paras) =>
      {
        RequestMessageReceiver.Logger(status, minorStatus, statusMessage, paras);

        // Only statuses ranked at or above Warning (numerically lower or equal) go back to the
        // sender; everything else is logged locally only.
        if (status <= MajorEnum.Warning)
          responses.Add(new ResponseMessage { Status = status, MinorStatus = minorStatus, Message = statusMessage, Paras = DeReferenceValues(paras) });

        // Lower enum values are more severe, so this keeps the most severe status seen, which the
        // reply carries.
        if (status < worstCase)
          worstCase = status;

        // Returning None leaves the wrapper free to carry on after a warning or error instead of
        // stopping.
        return LoggerResponseEnum.None;
      };

      var correlationTag = message.CorrelationTag;
      var correlationId = message.CorrelationId;

      RequestMessageReceiver.Logger(MajorEnum.Debug, MinorEnum.None, "Saving {0}", ListText(message.Values));

      // Cast throws InvalidCastException if any body item is not a T, before anything is saved.
      var stronglist = items.Cast<T>().ToList();

      _wrapper.SaveItems(stronglist, logback);

      // Correlation fields are copied from the request so the sender can match this reply to its
      // call.
      CurrentMessage.Respond(new ResponseMessage { CorrelationTag = correlationTag, CorrelationId = correlationId, Status = worstCase, MinorStatus = MinorEnum.SaveItem, Message = "Saved items", Paras = responses });
    }

    public void PurgeItems(IBooleanValue selectionExpression, RequestMessage message)
    {
      var responses = new List<object>();
      var worstCase = MajorEnum.Information;

      LoggerDelegate logback = (status, minorStatus, statusMessage, paras) =>
      {
        RequestMessageReceiver.Logger(status, minorStatus, statusMessage, paras);

        if (status <= MajorEnum.Warning)
          responses.Add(new ResponseMessage { Status = status, MinorStatus = minorStatus, Message = statusMessage, Paras = DeReferenceValues(paras) });

        if (status < worstCase)
          worstCase = status;

        return LoggerResponseEnum.None;
      };

      var correlationTag = message.CorrelationTag;
      var correlationId = message.CorrelationId;

      RequestMessageReceiver.Logger(MajorEnum.Debug, MinorEnum.None, "Deleting {0}", ListText(message.Values));

      //convert from strings to eids and do the purge

      List<ExternalIDType> eids = message.Values.Cast<string>().Select(id => new ExternalIDType(id)).ToList();

      // Message.Values must hold strings here; any other element type makes Cast throw before the
      // purge starts.
      _wrapper.PurgeItems(eids, logback);

      CurrentMessage.Respond(new ResponseMessage { CorrelationTag = correlationTag, CorrelationId = correlationId, Status = worstCase, MinorStatus = MinorEnum.PurgeItem, Message = "Purge items", Paras = responses });
    }

    public void DeleteCollection(RequestMessage message)
    {
      var responses = new List<object>();
      var worstCase = MajorEnum.Information;

      LoggerDelegate logback = (status, minorStatus, statusMessage, paras) =>
      {
        RequestMessageReceiver.Logger(status, minorStatus, statusMessage, paras);

        if (status <= MajorEnum.Warning)
          responses.Add(new ResponseMessage { Status = status, MinorStatus = minorStatus, Message = statusMessage, Paras = DeReferenceValues(paras) });

        //note that the warnings and errors get to be printed by the logger but the return is always none

        if (status < worstCase)
          worstCase = status;

        return LoggerResponseEnum.None;
      };

      var correlationTag = message.CorrelationTag;
      var correlationId = message.CorrelationId;

      // Deletes the whole collection; the request values are ignored.
      _wrapper.DeleteCollection(logback);

      CurrentMessage.Respond(new ResponseMessage { CorrelationTag = correlationTag, CorrelationId = correlationId, Status = worstCase, MinorStatus = MinorEnum.DeleteCollection, Message = "delete collection", Paras = responses });
    }

    public void GetItems(IBooleanValue selectionExpression, RequestMessage message)
    {
      var responses = new List<object>();
      var worstCase = MajorEnum.Information;

      LoggerDelegate logback = (status, minorStatus, statusMessage, paras) =>
      {
        RequestMessageReceiver.Logger(status, minorStatus, statusMessage, paras);

        if (status <= MajorEnum.Warning)
          responses.Add(new ResponseMessage { Status = status, MinorStatus = minorStatus, Message = statusMessage, Paras = DeReferenceValues(paras) });

        //note that the warnings and errors get to be printed by the logger but the return is always none

        if (status < worstCase)
          worstCase = status;

        return LoggerResponseEnum.None;
      };

      var correlationTag = message.CorrelationTag;
      var correlationId = message.CorrelationId;

      var values = new List<object>();

      //Trying to match by type does throw errors on the serialization and the type <T> results in an XmlSerializable object

      foreach (var item in _wrapper.GetItems(selectionExpression, logback))
        values.Add(item);

      // A null selection expression is reported as "all".
      RequestMessageReceiver.Logger(MajorEnum.Debug, MinorEnum.None, "Sending response message with {0} items for {1} selecting {2}", values.Count, correlationTag, selectionExpression == null ? "all" : selectionExpression.ToString());

      // Items go back as plain objects in Values, while warnings and errors ride in Paras.
      CurrentMessage.Respond(new ResponseMessage { CorrelationTag = correlationTag, CorrelationId = correlationId, Status = worstCase, MinorStatus = MinorEnum.GetItem, Message = "Get Items", Paras = responses, Values = values });
    }

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member '{name}'

    #region private methods

    //Simply dereference values because otherwise we have .NET xPath types which cannot be serialized as anything but XMLSerializables

    private static List<object> DeReferenceValues(object[] paras)
    {
      var values = new List<object>();

      // ToString is called on every parameter, so a null entry throws NullReferenceException; a
      // null array throws too.
      foreach (object value in paras)
        values.Add(value.ToString());

      return values;
    }

    private static string ListText(List<object> items)
    {
      if (items == null)
        return "null list";
      else
      {
        string s = string.Empty;

        foreach (var value in items)
        {
          // Seperator is called on the text built so far, so it presumably yields a comma only
          // once s is non-empty, giving e.g. "a,b".
          s += s.Seperator(",") + value.ToString();
        }

        // Produces the count followed by the braced list, e.g. three items "a","b","c" give
        // "3{a,b,c}"; an empty list gives "0{}".
        return string.Format("{0}{{{1}}}", items.Count, s);
      }
    }

    #endregion
  }
}
