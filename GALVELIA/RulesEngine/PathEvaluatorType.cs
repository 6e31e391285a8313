using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GALVELIA.RulesEngine
{
  public class PathEvaluatorType
  {
    /// <summary>
    /// Reads one named property from a value and yields its result as zero or more objects.
    /// </summary>
    private class PathElementType
    {
      private PropertyInfo _Prop;
      private string Name { get; set; }

      public PathElementType(string aName)
      {
        Name = aName;
      }

      public IEnumerable<object> GetValues(object forValue)
      {
        // The PropertyInfo is looked up from the runtime type of the first value passed, then
        // reused for later values.
        if (_Prop == null)
          _Prop = forValue.GetType().GetProperty(Name);
        if (_Prop == null)
          yield break;
        object oPropValue = _Prop.GetValue(forValue, null);
        // An IList result is flattened, so each element becomes a separate value for the next path
        // step.
        if (oPropValue is IList)
        {
          foreach (var oElement in (IList)oPropValue)
          {
            yield return oElement;
          }
          yield break;
        }
        // A null non-list result yields nothing, which ends that branch.
        if (oPropValue != null)
          yield return oPropValue;
        yield break;
      }
    }

    public string Path { get; private set; }
    private readonly List<PathElementType> PathElements = new List<PathElementType>();

    public PathEvaluatorType(string aPath)
    {
      Path = aPath;
      string[] stringSeparators = new string[] { "." };
      string[] result;

      result = Path.Split(stringSeparators, StringSplitOptions.None);

      // Index 0 is skipped, so "Order.Lines.Price" evaluates Lines then Price against the given
      // object.
      for (int i = 1; i < result.Length; i++)
      {
        string elementString = result[i];
        PathElements.Add(new PathElementType(elementString));
      }
    }

    public IEnumerable<object> GetValues(object forValue)
    {
      // A path with no dot has no elements and yields nothing.
      if (PathElements.Count > 0)
        foreach (var oElement in GetValues(forValue, 0))
        {
          yield return oElement;
        }
      yield break;
    }

    /// <summary>
    /// Walks depth-first and yields only values produced by the last path element.
    /// </summary>
    private IEnumerable<object> GetValues(object forValue, int pathElementIndex)
    {
      foreach (var oResult in PathElements[pathElementIndex].GetValues(forValue))
      {
        if (pathElementIndex == PathElements.Count - 1)
        {
          yield return oResult;
        }
        else
        {
          foreach (var oDeepValue in GetValues(oResult, pathElementIndex + 1))
            yield return oDeepValue;
        }

      }
      yield break;

    }
  }
}
