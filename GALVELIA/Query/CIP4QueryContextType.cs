using System;
using GALVELIA.Common;
using GALVELIA.Simple;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace GALVELIA.Query
{
    internal class CIP4QueryContextType
    {
        /// <summary>
        /// Simulates query execution by returning in-memory objects.
        /// </summary>
        /// <typeparam name="TItemType">The type of the objects with 
        /// which to simulate query execution.</typeparam>
        /// <param name="expression">The expression get executed.</param>
        /// <returns>The expression executed.</returns>
        internal static object Execute<TItemType>(Expression expression, bool IsEnumerable)
        {
            // A new wrapper is built for each execution, so items are fetched fresh from storage
            // every time the query runs.
            StrongWrapper<TItemType> wrapper = new StrongWrapper<TItemType>(Common.Globals.DefaultLogger);
            // The expression must represent a query over the data source. 
            if (!IsQueryOverDataSource(expression))
                throw new InvalidProgramException("No query over the data source was specified.");
            LocationFinder<TItemType> whereFinder =new LocationFinder<TItemType>() ;
            // Throws unless walking the first argument of each method call ends at a constant,
            // which is the queryable data source.
            CollectionExternalIDFromExpression(expression);
            // Nothing here sets TemplateItem on the new finder, so this check depends on
            // LocationFinder's own construction.
            if (whereFinder.TemplateItem == null)
                throw new InvalidQueryException("bug in the program.");

            IBooleanValue whereExpression = (IBooleanValue)whereFinder.TemplateItem;
            // execute the query convert to queryable so we can propogate the query from here back to the provider
            IEnumerable<TItemType> itemSequence = wrapper.GetItems(whereExpression, wrapper.Logger);
            System.Linq.IQueryable<TItemType> itemQueryable = itemSequence.AsQueryable<TItemType>();
            // Copy the expression tree that was passed in, changing only the first
            // argument of the innermost MethodCallExpression.
            ExpressionTreeModifier treeCopier = new ExpressionTreeModifier(itemQueryable);
            // The constant source at the root of the tree is replaced by the in-memory queryable,
            // so the same operators now run over the fetched items.
            Expression newExpressionTree = treeCopier.CopyAndModify(expression);
            // This step creates an IQueryable that executes by replacing Queryable methods with Enumerable methods.
            if (IsEnumerable)
                return itemQueryable.Provider.CreateQuery(newExpressionTree);
            else
                return itemQueryable.Provider.Execute(newExpressionTree);
        }

        private static void CollectionExternalIDFromExpression(Expression expression)
        {
            Expression currentExpression = expression;
            // Each step follows Arguments[0], which for Queryable operators is the source
            // sequence. A non-call expression reached before a constant causes the throw.
            while (currentExpression is MethodCallExpression)
            {
                MethodCallExpression methodCallExpression = (MethodCallExpression)currentExpression;
                currentExpression = methodCallExpression.Arguments[0];
                if (currentExpression is ConstantExpression)
                    return;
            }
            throw new System.ApplicationException(string.Format("Unable to find CollectionExternalID in {0}", expression));
        }

        private static bool IsQueryOverDataSource(Expression expression)
        {
            // If expression represents an unqueried IQueryable data source instance, 
            // expression is of type ConstantExpression, not MethodCallExpression.
            return (expression is MethodCallExpression);
        }
    }
}
