namespace Ixlano.Service.DataBase.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.EntityFrameworkCore;

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }

    public static class GuidExtensions
    {
        /// <summary>
        /// Returns a new unique Guid; the value it is called on is not used.
        /// </summary>
        public static Guid CreateUniqueGuid(this Guid value)
        {
            return Guid.NewGuid();
        }
    }

    public static class DbSetExtensions
    {
        /// <summary>
        /// Runs the given SQL as it stands and reads its rows as entities of the set.
        /// </summary>
        public static IEnumerable<T> SqlQuery<T>(this DbSet<T> set, string sql) where T : class
        {
            return set.FromSqlRaw(sql).AsEnumerable();
        }
    }
}
