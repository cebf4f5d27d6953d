/*
 * Checks the slow-EF performance log at its threshold. A duration one millisecond below EfSlowMs
 * leaves no buffered entry. One above adds exactly one EF-category entry and a WARN line, with the
 * fixed transaction id, to the info log file.
 */
using System;
using System.Linq;
using Allevik.Framework.WebApp.Diagnostics;
using Allevik.FrameWorkCore.Log;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class PerformanceMonitorLogTests
    {
        public PerformanceMonitorLogTests(HostFixture fixture)
        {
        }

        [Fact]
        public void SlowEf_WrittenOnlyAboveThreshold()
        {
            // A fresh name for each run, so entries buffered or logged by earlier runs cannot
            // satisfy the asserts.
            string method = "Query" + Guid.NewGuid().ToString("N");
            PerformanceMonitorLog.LogSlowEf(method, "Order", PerformanceMonitorLog.EfSlowMs - 1, 5);
            Assert.DoesNotContain(PerfMonitorBuffer.GetEntries(), e => e.Message.Contains(method));

            PerformanceMonitorLog.LogSlowEf(method, "Order", PerformanceMonitorLog.EfSlowMs + 1, 5);

            var entry = Assert.Single(PerfMonitorBuffer.GetEntries(), e => e.Message.Contains(method));
            Assert.Equal("EF", entry.Category);
            Assert.Contains("[WARN] " + PerformanceMonitorLog.FixedTransactionId + " [PERF][EF] method=" + method, LogConfigSwitch.ReadLog("log_info.log"));
        }
    }
}
