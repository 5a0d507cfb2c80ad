// Stand-in for the document database client's query: LINQ to objects over the documents that
// the session gave. Nothing here is ever stale, so customizations have nothing to wait for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Raven.Client
{
    class RavenQueryable<T> : IRavenQueryable<T>, IDocumentQueryCustomization
    {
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
            get { return inner.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
