// Stand-in for the document database client's query: LINQ to objects over the documents that
// the session gave. Nothing here is ever stale, so customizations have nothing to wait for.
// Like the server, a query that sets no page size with Take gives its first page only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Raven.Client
{
    class RavenQueryable<T> : IRavenQueryable<T>, IDocumentQueryCustomization
    {
        const int DefaultPageSize = 128;
        readonly IQueryable<T> inner;

        public RavenQueryable(IQueryable<T> inner)
        {
            this.inner = inner;
        }

        public IRavenQueryable<T> Customize(Action<IDocumentQueryCustomization> action)
        {
            action(this);
            return this;
        }

        public IDocumentQueryCustomization WaitForNonStaleResults()
        {
            return this;
        }

        public Expression Expression
        {
            get { return inner.Expression; }
        }

        public Type ElementType
        {
            get { return inner.ElementType; }
        }

        public IQueryProvider Provider
        {
            get { return new RavenQueryProvider(inner.Provider); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var call = inner.Expression as MethodCallExpression; call != null; call = call.Arguments[0] as MethodCallExpression)
            {
                // A Take anywhere along the chain of calls lets every requested result through,
                // whereas RavenDB's server still caps a page at its maximum page size, 1024 by
                // default.
                if (call.Method.Name == "Take") return inner.GetEnumerator();
            }
            return inner.Take(DefaultPageSize).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    class RavenQueryProvider : IQueryProvider
    {
        readonly IQueryProvider inner;

        public RavenQueryProvider(IQueryProvider inner)
        {
            this.inner = inner;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            return inner.CreateQuery(expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new RavenQueryable<TElement>(inner.CreateQuery<TElement>(expression));
        }

        public object Execute(Expression expression)
        {
            return inner.Execute(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return inner.Execute<TResult>(expression);
        }
    }
}
