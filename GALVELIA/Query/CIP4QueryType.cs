using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using GALVELIA.RulesEngine;

namespace GALVELIA.Query
{
    /// <summary>
    /// The LINQ face of a wrapper's collection (StrongWrapper.Items). Each query is run by
    /// CIP4QueryContextType.Execute over the items it fetches from the collection.
    /// </summary>
    public class CIP4QueryType<T> : IOrderedQueryable<T>
    {
        public CIP4QueryType()
        {
            Provider = new CIP4QueryProviderType<T>();
            Expression = Expression.Constant(this);
        }

        public CIP4QueryType(IQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression;
        }

        public Type ElementType { get { return typeof(T); } }

        public Expression Expression { get; private set; }

        public IQueryProvider Provider { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Builds the queries over a collection of TItemType and runs them.
    /// </summary>
    internal class CIP4QueryProviderType<TItemType> : IQueryProvider
    {
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new CIP4QueryType<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(CIP4QueryType<>).MakeGenericType(elementType), this, expression);
        }

        public object Execute(Expression expression)
        {
            return CIP4QueryContextType.Execute<TItemType>(expression, false);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)CIP4QueryContextType.Execute<TItemType>(expression, typeof(TResult).IsGenericType && typeof(TResult).GetGenericTypeDefinition() == typeof(IEnumerable<>));
        }
    }

    /// <summary>
    /// Gives the selection the items are fetched with before the query runs over them. The
    /// query itself does the filtering, so the selection is every item of the collection.
    /// </summary>
    internal class LocationFinder<TItemType>
    {
        public LocationFinder()
        {
            TemplateItem = new BooleanAtomType(true);
        }

        public object TemplateItem { get; private set; }
    }

    /// <summary>
    /// Copies a query's expression tree with its source, the CIP4QueryType constant, replaced
    /// by the given queryable.
    /// </summary>
    internal class ExpressionTreeModifier : ExpressionVisitor
    {
        private readonly IQueryable _items;

        internal ExpressionTreeModifier(IQueryable items)
        {
            _items = items;
        }

        internal Expression CopyAndModify(Expression expression)
        {
            return Visit(expression);
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            if (c.Type.IsGenericType && c.Type.GetGenericTypeDefinition() == typeof(CIP4QueryType<>))
                return Expression.Constant(_items);
            return c;
        }
    }

    public class InvalidQueryException : Exception
    {
        public InvalidQueryException(string message) : base(message)
        {
        }
    }
}
