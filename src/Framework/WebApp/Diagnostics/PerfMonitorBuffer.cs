/*
 * Process-wide buffer of recent diagnostic lines. Writers enqueue a line and then trim from the
 * front, and readers get a copy, oldest first, with times in local time.
 */
using System;
using System.Collections.Concurrent;

namespace Allevik.Framework.WebApp.Diagnostics
{
    /// <summary>
    /// 内存中最近的性能诊断记录（最多 Capacity 条，旧的先丢弃）
    /// </summary>
    public static class PerfMonitorBuffer
    {
        public const int Capacity = 1000;

        private static readonly ConcurrentQueue<(DateTime Time, string Category, string Message)> entries = new ConcurrentQueue<(DateTime, string, string)>();

        public static void Add(string category, string message)
        {
            entries.Enqueue((DateTime.Now, category, message));
            // Trimming stops once Count is back at Capacity or the queue is empty.
            while (entries.Count > Capacity && entries.TryDequeue(out _))
            {
            }
        }

        public static (DateTime Time, string Category, string Message)[] GetEntries() => entries.ToArray();
    }
}
