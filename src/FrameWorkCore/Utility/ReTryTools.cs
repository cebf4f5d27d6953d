/*
 * Runs a delegate until it returns or Times attempts are used up, sleeping between failures; both
 * settings are static and shared by all callers.
 */
using System;
using System.Threading;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 重试：调用失败时再试，最多 Times 次，最后一次的异常照抛
    /// </summary>
    public static class ReTryTools
    {
        public static int Times = 3;

        public static int IntervalMilliseconds = 200;

        public static TR ReTry<T1, TR>(Func<T1, TR> func, T1 arg1) => Run(() => func(arg1));

        public static TR ReTry<T1, T2, TR>(Func<T1, T2, TR> func, T1 arg1, T2 arg2) => Run(() => func(arg1, arg2));

        public static TR ReTry<T1, T2, T3, TR>(Func<T1, T2, T3, TR> func, T1 arg1, T2 arg2, T3 arg3) => Run(() => func(arg1, arg2, arg3));

        public static void ReTry<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2) => Run(() => { action(arg1, arg2); return true; });

        private static TR Run<TR>(Func<TR> func)
        {
            // Trace with Times 3: failures of attempts 1 and 2 are caught and followed by a 200 ms
            // sleep; on attempt 3 the filter is false and the exception propagates. Times of 1 or
            // less means one attempt.
            for (int i = 1; ; i++)
            {
                try
                {
                    return func();
                }
                catch (Exception) when (i < Times)
                {
                    Thread.Sleep(IntervalMilliseconds);
                }
            }
        }
    }
}
