namespace GALVELIA.DataProvider.MassTransit
{
  using System;
  using System.Collections.Generic;
  using GALVELIA.Common;

  /// <summary>
  /// What a request and its answer share: the answer copies both from the request.
  /// </summary>
  public abstract class CorrelatedMessage
  {
    public string CorrelationTag { get; set; }
    public Guid CorrelationId { get; set; }
  }

  /// <summary>
  /// A request to the receiver: Operation (SaveItems, PurgeItems, GetItems or DeleteCollection)
  /// on the collection of the item type named by ItemType (an assembly-qualified name); Values
  /// holds the items to save or the external IDs (strings) to purge.
  /// </summary>
  public class RequestMessage : CorrelatedMessage
  {
    public MinorEnum Operation { get; set; }
    public string ItemType { get; set; }
    public IBooleanValue SelectionExpression { get; set; }
    public List<object> Values { get; set; }
  }

  /// <summary>
  /// The receiver's answer: its Paras hold the warnings and errors (ResponseMessages) raised while
  /// serving the request, its Values the items got.
  /// </summary>
  public class ResponseMessage : CorrelatedMessage
  {
    public MajorEnum Status { get; set; }
    public MinorEnum MinorStatus { get; set; }
    public string Message { get; set; }
    public List<object> Paras { get; set; }
    public List<object> Values { get; set; }
  }
}
