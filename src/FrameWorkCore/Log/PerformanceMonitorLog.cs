/*
 * Decides whether a timing or thread-pool reading is worth recording and, if it is, formats it
 * with a thread-pool snapshot and passes it to Write. Each convenience method compares its elapsed
 * time against a settable threshold. Most of them also fire when busy worker threads reach
 * WorkerBusyWarn, so load alone can trigger a log line. Write sends every message both to
 * PerfMonitorBuffer and to LogEx under one fixed transaction id, and it swallows any exception.
 * Apart from the thresholds, the only shared mutable state is the timestamp that rate-limits
 * LogThreadPoolIfBusy.
 */
using System.Diagnostics;
using System.Threading;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 性能监控日志 — CPU卡死诊断专用
    /// 通过 LogEx.LogInfoByTransactionId 输出
    /// 使用固定 transactionId
    /// </summary>
    public static class PerformanceMonitorLog
    {
        /// <summary>性能诊断专用 transactionId（固定值，便于搜索）</summary>
        public const string FixedTransactionId = "PERF_CPU_THREAD_DIAG";

        /// <summary>请求耗时阈值: 超过此毫秒数才写日志</summary>
        public static int RequestSlowMs { get; set; } = 1000;

        /// <summary>会话延长阈值: 超过此毫秒数才写日志</summary>
        public static int SessionExtendSlowMs { get; set; } = 20;

        /// <summary>EF 查询耗时阈值: 超过此毫秒数才写日志</summary>
        public static int EfSlowMs { get; set; } = 3000;

        /// <summary>LOG 请求耗时/写入耗时阈值 — 超过此值才写 LOG_REQUEST</summary>
        public static int LogRequestSlowMs { get; set; } = 3000;

        /// <summary>线程池忙碌阈值: Worker 线程忙碌数超过此值时额外打印线程池快照</summary>
        public static int WorkerBusyWarn { get; set; } = 100;

        /// <summary>ETCP 阶段耗时阈值: 超过此毫秒数才写 STAGE 日志</summary>
        public static int StageSlowMs { get; set; } = 50;

        // ===== 核心写日志方法 =====

        /// <summary>
        /// 写性能日志（统一入口）
        /// 通过 LogEx.LogInfoByTransactionId 写入，
        /// 使用固定 transactionId 方便按 TransactionId 搜索。
        /// </summary>
        public static void Write(string category, string message, bool warning = true)
        {
            try
            {
                // The buffer is fed before LogEx inside the same try, so if Add throws, the LogEx
                // write for this message is skipped as well.
                Allevik.Framework.WebApp.Diagnostics.PerfMonitorBuffer.Add(category, message);
                LogEx.LogInfoByTransactionId(
                    $"[PERF][{category}] {message}",
                    FixedTransactionId,
                    warning,
                    true);
            }
            catch
            {
                // 日志写入失败静默处理，绝不影响业务
            }
        }

        // ===== 线程池快照 =====

        /// <summary>
        /// 获取线程池快照字符串
        /// </summary>
        public static string GetThreadPoolSnapshot()
        {
            int workerAvail, iocpAvail;
            // Busy counts are derived as max minus available for each pool.
            ThreadPool.GetAvailableThreads(out workerAvail, out iocpAvail);

            int workerMax, iocpMax;
            ThreadPool.GetMaxThreads(out workerMax, out iocpMax);

            int workerMin, iocpMin;
            ThreadPool.GetMinThreads(out workerMin, out iocpMin);

            // For example, max 32767 and available 32667 give busy 100, which meets the default
            // WorkerBusyWarn of 100.
            int workerBusy = workerMax - workerAvail;
            int iocpBusy = iocpMax - iocpAvail;

            return $"workerBusy={workerBusy}/{workerMax}(min={workerMin},free={workerAvail})" +
                   $" iocpBusy={iocpBusy}/{iocpMax}(min={iocpMin},free={iocpAvail})" +
                   $" threadCount={ThreadPool.ThreadCount} pending={ThreadPool.PendingWorkItemCount}";
        }

        /// <summary>
        /// 获取 Worker 线程忙碌数
        /// </summary>
        public static int GetWorkerBusy()
        {
            int avail, ioAvail;
            ThreadPool.GetAvailableThreads(out avail, out ioAvail);
            int max, ioMax;
            ThreadPool.GetMaxThreads(out max, out ioMax);
            // This is the same max-minus-available calculation as the snapshot, but for worker
            // threads only, so callers can test load without building the full string.
            return max - avail;
        }

        // ===== 便捷方法 =====

        /// <summary>
        /// 请求耗时日志 — 含线程池状态快照
        /// </summary>
        public static void LogSlowRequest(string path, long elapsedMs, string extra = null)
        {
            // Either condition is enough. A 200 ms request still logs when 150 workers are busy,
            // and a 1000 ms request logs even on an idle pool.
            bool needDetail = elapsedMs >= RequestSlowMs || GetWorkerBusy() >= WorkerBusyWarn;
            if (!needDetail) return;

            Write("REQ",
                $"path={path} elapsed={elapsedMs}ms {GetThreadPoolSnapshot()}" +
                (string.IsNullOrEmpty(extra) ? "" : ($" " + extra)));
        }

        /// <summary>
        /// SESSION_EXTEND 诊断日志 — 记录 ETCP 会话延续的耗时和结论。
        /// 仅在 elapsedMs >= SessionExtendSlowMs 或 Worker 线程忙碌时输出。
        /// </summary>
        /// <param name="elapsedMs">延长操作总耗时（毫秒）</param>
        /// <param name="ssidHint">SSID 截断提示（前4位）</param>
        /// <param name="key1Exists">外层 SSID 键是否存在</param>
        /// <param name="key2Exists">内层 SSID 键是否存在</param>
        /// <param name="extra">额外信息</param>
        public static void LogSessionExtend(long elapsedMs, string ssidHint, bool key1Exists, bool key2Exists, string extra = null)
        {
            // The default threshold of 20 ms is much lower than the request threshold, so most
            // slow session extensions are logged even without thread-pool pressure.
            bool needDetail = elapsedMs >= SessionExtendSlowMs || GetWorkerBusy() >= WorkerBusyWarn;
            if (!needDetail) return;

            Write("SESSION_EXTEND",
                $"elapsed={elapsedMs}ms" +
                $" ssid={ssidHint}" +
                $" key1Exists={key1Exists}" +
                $" key2Exists={key2Exists}" +
                $" {GetThreadPoolSnapshot()}" +
                (string.IsNullOrEmpty(extra) ? "" : (" " + extra)));
        }

        /// <summary>
        /// EF 查询日志 — 含线程池状态快照
        /// </summary>
        public static void LogSlowEf(string method, string entityType, long elapsedMs, int rowCount, string extra = null)
        {
            // Unlike the request and session methods, EF logging depends on elapsed time alone;
            // thread-pool load never triggers it.
            if (elapsedMs < EfSlowMs) return;

            Write("EF",
                $"method={method} entity={entityType} elapsed={elapsedMs}ms" +
                $" rows={rowCount}" +
                $" " + GetThreadPoolSnapshot() +
                (string.IsNullOrEmpty(extra) ? "" : (" " + extra)));
        }

        /// <summary>
        /// LOG 请求耗时日志 — 记录请求总耗时和 DB 写入耗时
        /// </summary>
        public static void LogSlowLogRequest(string path, long requestElapsedMs, long writeElapsedMs = 0, string extra = null)
        {
            // Request time and write time are each compared with the same LogRequestSlowMs
            // threshold. Worker load is not considered here.
            bool needDetail = requestElapsedMs >= LogRequestSlowMs || writeElapsedMs >= LogRequestSlowMs;
            if (!needDetail) return;

            Write("LOG_REQUEST",
                $"path={path} requestElapsed={requestElapsedMs}ms writeElapsed={writeElapsedMs}ms" +
                $" {GetThreadPoolSnapshot()}" +
                (string.IsNullOrEmpty(extra) ? "" : (" " + extra)));
        }

        /// <summary>
        /// 线程池快照定时采样 — 每 minIntervalSeconds 秒最多采样 1 次（通过 Stopwatch 时间戳与 CAS 控制频率）
        /// 仅在 Worker 线程忙碌超过阈值时才写入，避免日志泛滥
        /// </summary>
        private static long _lastThreadPoolLogTicks;
        /// <summary>
        /// A value of 0 makes the interval 0 ticks, so the interval check never blocks. Calls are
        /// then limited only by the busy check and the compare-exchange.
        /// </summary>
        public static void LogThreadPoolIfBusy(int minIntervalSeconds = 5)
        {
            if (GetWorkerBusy() < WorkerBusyWarn) return;

            long now = Stopwatch.GetTimestamp();
            long last = Interlocked.Read(ref _lastThreadPoolLogTicks);
            // The interval is measured in Stopwatch ticks rather than DateTime ticks. With a
            // Frequency of 10,000,000 and the default of 5 seconds, that is 50,000,000 ticks.
            long intervalTicks = (long)(Stopwatch.Frequency * minIntervalSeconds);

            // Zero means nothing has been logged yet, so the first busy call always passes. After
            // this check, the compare-exchange stores now only if the field still holds the value
            // this thread read. When concurrent callers race, just the winner logs and the others
            // return.
            if (last != 0 && (now - last) < intervalTicks) return;

            // 使用 CAS 确保只有一个线程执行采样
            if (Interlocked.CompareExchange(ref _lastThreadPoolLogTicks, now, last) != last) return;

            Write("THREADPOOL", GetThreadPoolSnapshot());
        }

        /// <summary>
        /// ETCP 阶段耗时日志 — 手动打点模式
        /// </summary>
        public static void LogStage(string action, string stage, long elapsedMs, string extra = null, bool force = false)
        {
            // A force value of true bypasses both thresholds. Otherwise the stage is logged when
            // it is slow or the pool is busy. Here extra comes before the snapshot, the reverse of
            // the other methods.
            if (!force && elapsedMs < StageSlowMs && GetWorkerBusy() < WorkerBusyWarn) return;

            Write("STAGE",
                $"action={action} stage={stage} elapsed={elapsedMs}ms" +
                (string.IsNullOrEmpty(extra) ? "" : (" " + extra)) +
                " " + GetThreadPoolSnapshot());
        }
    }
}
