/*
 * Runs a selector over a list in contiguous index ranges, one Parallel.For iteration per range.
 * Each range writes only its own slots of a preallocated array, so no lock is needed and the
 * output keeps the input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allevik.Framework.Localization;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.Extensions.Logging;

namespace Allevik.Framework.Threading
{
    public static class ParallelRunnerExtensions
    {
        /// <summary>
        /// 按 batchSize 分批并行执行 selector，结果与 source 顺序一一对应；
        /// 各工作线程使用调用方的用户语言（localizer），失败时记入 logger 后抛出
        /// </summary>
        public static List<TR> ParallelRunner<T, TR>(this IList<T> source, Func<T, TR> selector, int batchSize, ILogger logger, ILocalizer localizer)
        {
            var result = new TR[source.Count];
            int size = Math.Max(1, batchSize);
            string language = localizer?.Language;
            try
            {
                // The batch count is rounded up: 10 items with size 4 give 3 batches, covering
                // indexes 0-3, 4-7 and 8-9. An empty list gives no batches and an empty result.
                Parallel.For(0, (source.Count + size - 1) / size, batch =>
                {
                    if (language != null)
                    {
                        UserContext.SetUserLanguages(language);
                    }
                    for (int i = batch * size; i < Math.Min(source.Count, (batch + 1) * size); i++)
                    {
                        result[i] = selector(source[i]);
                    }
                });
            }
            catch (AggregateException ex)
            {
                logger?.LogError(ex, "ParallelRunner");
                // A single failure is rethrown as itself, and several failures as the whole
                // AggregateException.
                throw ex.InnerExceptions.Count == 1 ? ex.InnerExceptions[0] : ex;
            }
            return result.ToList();
        }
    }
}
