/*
 * Classifies SQL text only by its leading characters, ignoring case and using the invariant
 * culture. Insert, delete or update counts as DML, while update or delete alone counts as a
 * modifying statement.
 */
using System;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    public class SqlStringHelp
    {
        /// <summary>
        /// 是否DML语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool IsDMLSql(string sql)
        {
            // Only the very start of the string is tested, so "Insert into t" returns true but "
            // insert into t" with a leading space returns false; a null sql throws.
            if (sql.StartsWith("insert", StringComparison.InvariantCultureIgnoreCase) ||
                sql.StartsWith("delete", StringComparison.InvariantCultureIgnoreCase) ||
                sql.StartsWith("update", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 是否update或者delete语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool IsUpdateDeleteSql(string sql)
        {
            // Combines the two single-keyword checks, so an insert statement returns false here
            // even though IsDMLSql accepts it.
            if (IsUpdateSql(sql) || IsDeleteSql(sql))
            {
                return true;
            }
            return false;
        }

        public static bool IsUpdateSql(string sql)
        {
            if (sql.StartsWith("update", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public static bool IsDeleteSql(string sql)
        {
            if (sql.StartsWith("delete", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
