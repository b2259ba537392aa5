// Stand-in for the Azure Mobile Apps client's tables and queries (IMobileServiceTable<T>,
// IMobileServiceTableQuery<T>): a server table of the backend replacement; queries are evaluated for
// real (LINQ to objects) on its rows. Not a port of the client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Azure.Mobile.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);

        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);

        Task<List<T>> ToListAsync();

        Task<IEnumerable<T>> ToEnumerableAsync();
    }

    public interface IMobileServiceTable<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task<IEnumerable<T>> ToEnumerableAsync();

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);
    }

    /// <summary>A query over rows from some source: the steps are applied to the deserialized rows.</summary>
    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        readonly Func<Task<IEnumerable<JObject>>> rows;
        readonly Func<IQueryable<T>, IQueryable<T>> steps;

        public MobileServiceTableQuery(Func<Task<IEnumerable<JObject>>> rows, Func<IQueryable<T>, IQueryable<T>> steps = null)
        {
            this.rows = rows;
            this.steps = steps ?? (q => q);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) =>
            new MobileServiceTableQuery<T>(rows, q => steps(q).Where((Expression<Func<T, bool>>)new NullPropagation().Visit(predicate)));

        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) =>
            new MobileServiceTableQuery<T>(rows, q => steps(q).OrderBy(keySelector));

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) =>
            new MobileServiceTableQuery<T>(rows, q => steps(q).OrderByDescending(keySelector));

        /// <summary>The query applied to rows given by the caller (a pull applies it to server rows).</summary>
        internal List<T> Apply(IEnumerable<JObject> source) => steps(source.Select(r => r.ToObject<T>()).AsQueryable()).ToList();

        public async Task<List<T>> ToListAsync() => Apply(await rows());

        public async Task<IEnumerable<T>> ToEnumerableAsync() => await ToListAsync();
    }

    /// <summary>
    /// A filter runs on the server (OData) or in the local store (SQL), where a function of a null
    /// column is null and a test on it false, not an error: a call on a null object gives the same here.
    /// </summary>
    internal class NullPropagation : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var call = (MethodCallExpression)base.VisitMethodCall(node);
            if (call.Object == null || call.Object.Type.IsValueType || (call.Type.IsValueType && call.Type != typeof(bool)))
                return call;
            return Expression.Condition(Expression.Equal(call.Object, Expression.Constant(null, call.Object.Type)),
                call.Type == typeof(bool) ? Expression.Constant(false) : Expression.Constant(null, call.Type), call);
        }
    }

    internal class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        readonly MobileServiceClient client;
        readonly string tableName;

        public MobileServiceTable(MobileServiceClient client, string tableName)
        {
            this.client = client;
            this.tableName = tableName;
        }

        MobileServiceTableQuery<T> CreateQuery() =>
            new MobileServiceTableQuery<T>(() => Task.Run(() => (IEnumerable<JObject>)client.Backend.Read(tableName)));

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);

        public Task<IEnumerable<T>> ToEnumerableAsync() => CreateQuery().ToEnumerableAsync();

        /// <summary>The item gets the id and timestamps the server gave it.</summary>
        public async Task InsertAsync(T instance)
        {
            var result = await Task.Run(() => client.Backend.Insert(tableName, JObject.FromObject(instance)));
            JsonSerializer.CreateDefault().Populate(result.CreateReader(), instance);
        }

        public async Task UpdateAsync(T instance)
        {
            var item = JObject.FromObject(instance);
            if (string.IsNullOrEmpty(MobileServiceBackend.IdOf(item)))
                throw new ArgumentException("The item has no id.", nameof(instance));
            var result = await Task.Run(() => client.Backend.Update(tableName, item));
            JsonSerializer.CreateDefault().Populate(result.CreateReader(), instance);
        }

        public async Task DeleteAsync(T instance)
        {
            var id = MobileServiceBackend.IdOf(JObject.FromObject(instance));
            if (string.IsNullOrEmpty(id))
                throw new ArgumentException("The item has no id.", nameof(instance));
            await Task.Run(() => client.Backend.Delete(tableName, id));
        }
    }
}
