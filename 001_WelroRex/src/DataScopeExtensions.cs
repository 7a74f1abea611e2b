/*
 * Narrows a query to rows whose branch is among the user's allowed branch IDs. It builds the
 * filter as an expression tree from the given selector, so a LINQ provider can translate it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Sorguları kullanıcının veri kapsamına (izinli şubeler) göre daraltır; tam yetkili kullanıcıda sorgu değişmez.
    /// </summary>
    public static class DataScopeExtensions
    {
        public static IQueryable<T> ApplyBranchScope<T>(this IQueryable<T> query, DataScope scope, Expression<Func<T, int?>> branchSelector)
        {
            if (scope == null || scope.HasFullAccess || scope.AllowedBranchIds == null)
                return query;

            var allowedIds = scope.AllowedBranchIds.ToList();
            var parameter = branchSelector.Parameters[0];
            var branch = branchSelector.Body;
            var hasValue = Expression.Property(branch, "HasValue");
            var contains = Expression.Call(typeof(Enumerable), "Contains", new[] { typeof(int) },
                Expression.Constant(allowedIds), Expression.Property(branch, "Value"));
            // Rows with a null branch fail the HasValue test and drop out: with allowed IDs {3,
            // 5}, branch 5 stays, while branch 7 and a null branch are removed.
            var predicate = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(hasValue, contains), parameter);
            return query.Where(predicate);
        }
    }
}
