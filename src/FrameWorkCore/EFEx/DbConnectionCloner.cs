/*
 * Keys a factory delegate to a live DbConnection instance so another connection can be produced
 * from it later. Register stores the delegate in a weak table, HasRegisteredClone checks for an
 * entry, and TryClone runs the delegate. An entry goes away once its connection is
 * garbage-collected.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace Allevik.FrameWorkCore.EFEx
{
    // 内部辅助类：用于为某连接实例绑定一个克隆器
    internal static class DbConnectionCloner
    {
        private sealed class CloneHolder
        {
            public Func<DbConnection> Clone;
        }

        // 弱引用表：连接实例 -> 克隆器
        private static readonly ConditionalWeakTable<DbConnection, CloneHolder> Table = new();

        public static void Register(DbConnection connection, Func<DbConnection> clone)
        {
            if (connection == null || clone == null)
                return;

            // AddOrUpdate replaces any earlier delegate for this instance, so the last Register
            // call wins.
            Table.AddOrUpdate(connection, new CloneHolder { Clone = clone });
        }

        public static bool HasRegisteredClone(DbConnection connection)
        {
            return connection != null && Table.TryGetValue(connection, out _);
        }

        public static bool TryClone(DbConnection connection, out DbConnection clone)
        {
            clone = null;
            if (connection == null)
                return false;

            if (!Table.TryGetValue(connection, out var holder))
                return false;

            if (holder.Clone == null)
                return false;

            clone = holder.Clone();
            // A factory that returns null still counts as failure.
            return clone != null;
        }
    }
}
