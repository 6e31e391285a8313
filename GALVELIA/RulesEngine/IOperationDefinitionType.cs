/*
 * Declares an empty interface with no members, plus aliases for a string-keyed dictionary of its
 * implementers.
 */
using System.Collections.Generic;
using GALVELIA.Common;

namespace GALVELIA.RulesEngine
{
    using CIDictionary = Dictionary<string, IOperationDefinitionType>;
    using CINameOperationDefinitionType = KeyValuePair<string, IOperationDefinitionType>;

    public interface IOperationDefinitionType { }
}
