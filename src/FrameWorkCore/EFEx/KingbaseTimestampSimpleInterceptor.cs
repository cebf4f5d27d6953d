/*
 * Rewrites EF Core commands sent over a Kdbndp connection whose SQL mentions the quoted identifier
 * "TS": each DateTime parameter compared with "TS" is replaced by an inline quoted timestamp
 * literal and then removed from the command. Each of the six executing hooks (non-query, reader
 * and scalar, sync and async) logs in debug mode, runs ProcessCommand, then returns the base
 * result. The rewrite therefore finishes before the command reaches the database. ProcessCommand
 * relies on FindTsParameters to choose which parameters qualify. The class keeps no state between
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Kdbndp;
using Allevik.FrameWorkCore.Utility;
using System.Linq;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// KingBase timestamp拦截器 - 简化版本，直接处理参数替换
    /// </summary>
    public class KingbaseTimestampSimpleInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Holds no state; it only reports its creation when ServiceEnvironment.IsDebug is true.
        /// </summary>
        public KingbaseTimestampSimpleInterceptor()
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] 拦截器已创建");
            }
        }

        public override InterceptionResult<int> NonQueryExecuting(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<int> result)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] NonQueryExecuting 被调用");
            }
            // ProcessCommand changes CommandText and Parameters in place, so the base call and
            // execution see the rewritten command; the interception result itself is passed
            // through unchanged.
            ProcessCommand(command);
            return base.NonQueryExecuting(command, eventData, result);
        }

        public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<int> result,
            CancellationToken cancellationToken = default)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] NonQueryExecutingAsync 被调用");
            }
            // The rewrite runs synchronously before the base ValueTask is returned, so nothing
            // here is awaited.
            ProcessCommand(command);
            return base.NonQueryExecutingAsync(command, eventData, result, cancellationToken);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<DbDataReader> result)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] ReaderExecuting 被调用");
            }
            ProcessCommand(command);
            return base.ReaderExecuting(command, eventData, result);
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<DbDataReader> result,
            CancellationToken cancellationToken = default)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] ReaderExecutingAsync 被调用");
            }
            ProcessCommand(command);
            return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
        }

        public override InterceptionResult<object?> ScalarExecuting(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<object?> result)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] ScalarExecuting 被调用");
            }
            ProcessCommand(command);
            return base.ScalarExecuting(command, eventData, result);
        }

        public override ValueTask<InterceptionResult<object?>> ScalarExecutingAsync(
            DbCommand command,
            CommandEventData eventData,
            InterceptionResult<object?> result,
            CancellationToken cancellationToken = default)
        {
            if (ServiceEnvironment.IsDebug())
            {
                Console.WriteLine("[KingbaseTimestampSimpleInterceptor] ScalarExecutingAsync 被调用");
            }
            ProcessCommand(command);
            return base.ScalarExecutingAsync(command, eventData, result, cancellationToken);
        }

        private void ProcessCommand(DbCommand command)
        {
            // Commands on any other connection type, a null connection or empty text pass through
            // untouched.
            if (command.Connection is KdbndpConnection &&
                !string.IsNullOrEmpty(command.CommandText))
            {
                // 检查SQL中是否包含TS字段
                var sql = command.CommandText;
                // This pre-check is case-insensitive, as is the regex in FindTsParameters, so a
                // quoted "ts" also qualifies.
                if (sql.ToUpper().Contains("\"TS\""))
                {
                    var originalSql = command.CommandText;
                    // Set once any parameter is substituted; parameters are removed only when it
                    // is true.
                    var replacedAny = false;
                    
                    if (ServiceEnvironment.IsDebug())
                    {
                        Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 处理SQL: {originalSql}");
                        Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 参数数量: {command.Parameters.Count}");
                    }
                    
                    // 只处理已知的TS字段参数，避免误替换其他DateTime参数
                    var tsParameters = FindTsParameters(command);
                    
                    // 按参数名长度降序排序，从最具体的参数开始替换
                    // 这样避免 @__p_0 被 @__p_0_1 的子串替换
                    var parametersToProcess = command.Parameters.Cast<DbParameter>()
                        .Where(p => p.Value is DateTime && tsParameters.Contains(p.ParameterName))
                        .OrderByDescending(p => p.ParameterName.Length)
                        .ToList();
                    
                    // The list was built with ToList, so removing parameters later does not
                    // disturb it. Longer names come first, e.g. @__p_0_1 before @__p_0.
                    foreach (var parameter in parametersToProcess)
                    {
                        // Repeats the type test only to bind dateValue; the filter above already
                        // guaranteed a DateTime.
                        if (parameter.Value is DateTime dateValue)
                        {
                            // 将DateTime转换为数据库可接受的字符串格式
                            var sqlLiteral = dateValue.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                            
                            // 使用正则表达式进行精确替换，确保参数名边界匹配
                            // 匹配参数名前后的非单词字符（如空格、括号、逗号）或字符串边界
                            var escapedParamName = Regex.Escape(parameter.ParameterName);
                            // The lookarounds reject a match next to a word character, and "_" and
                            // digits are word characters, so @__p_0 never matches inside @__p_0_1.
                            // Regex.Replace replaces every occurrence of the name in the SQL, not
                            // only the one after "TS".
                            var pattern = $@"(?<!\w){escapedParamName}(?!\w)";
                            
                            // The literal is wrapped in single quotes and keeps six fractional
                            // digits; the "ffffff" specifier truncates the seventh tick digit
                            // rather than rounding it.
                            command.CommandText = Regex.Replace(
                                command.CommandText, 
                                pattern, 
                                $"'{sqlLiteral}'");
                            
                            // Set even if the pattern found no occurrence, because Regex.Replace
                            // returns the text unchanged without reporting whether anything
                            // matched.
                            replacedAny = true;
                            
                            if (ServiceEnvironment.IsDebug())
                            {
                                Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 替换TS参数 {parameter.ParameterName}:");
                                Console.WriteLine($"  原始DateTime: {dateValue:yyyy-MM-dd HH:mm:ss.fffffff}");
                                Console.WriteLine($"  替换为字符串: '{sqlLiteral}'");
                                Console.WriteLine($"  使用正则表达式: {pattern}");
                            }
                        }
                    }
                    
                    // 调试：显示跳过的非TS DateTime参数
                    if (ServiceEnvironment.IsDebug())
                    {
                        // Debug-only pass that lists DateTime parameters whose names were not
                        // captured next to "TS"; they stay bound as parameters.
                        foreach (DbParameter param in command.Parameters)
                        {
                            if (param.Value is DateTime && !tsParameters.Contains(param.ParameterName))
                            {
                                Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 跳过非TS DateTime参数 {param.ParameterName}: {param.Value}");
                            }
                        }
                    }
                    
                    // Parameters are removed only after all replacements are done, so each regex
                    // is still built from a parameter that is present on the command.
                    if (replacedAny)
                    {
                        // 移除已替换的参数
                        foreach (var parameter in parametersToProcess)
                        {
                            // Removes the parameter objects that were substituted, leaving the
                            // command to bind only the remaining parameters.
                            command.Parameters.Remove(parameter);
                        }
                        
                        if (ServiceEnvironment.IsDebug())
                        {
                            Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 原SQL: {originalSql}");
                            Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 新SQL: {command.CommandText}");
                            Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 移除了 {parametersToProcess.Count} 个TS DateTime参数");
                            Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 剩余参数数量: {command.Parameters.Count}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查找SQL中与TS字段相关的参数名
        /// </summary>
        private HashSet<string> FindTsParameters(DbCommand command)
        {
            // Captured names keep their leading @, so ProcessCommand's Contains check compares
            // them with ParameterName including that prefix; the set collapses repeated names.
            var tsParameters = new HashSet<string>();
            var sql = command.CommandText;
            
            // 使用正则表达式查找 "TS" = @参数名 的模式
            var pattern = @"""TS""\s*=\s*(@\w+)";
            // Only equality with "TS" followed by a parameter is found: `"TS" = @p1` yields @p1,
            // and a table prefix such as t."TS" still matches. `"TS" > @p1` and `@p1 = "TS"` are
            // not found.
            var matches = Regex.Matches(sql, pattern, RegexOptions.IgnoreCase);
            
            foreach (Match match in matches)
            {
                // The pattern has exactly one capture group, so this test always passes.
                if (match.Groups.Count > 1)
                {
                    var paramName = match.Groups[1].Value;
                    tsParameters.Add(paramName);
                    
                    if (ServiceEnvironment.IsDebug())
                    {
                        Console.WriteLine($"[KingbaseTimestampSimpleInterceptor] 检测到TS参数: {paramName}");
                    }
                }
            }
            
            // An empty set means no parameter qualifies, so ProcessCommand replaces and removes
            // nothing.
            return tsParameters;
        }
    }
}
