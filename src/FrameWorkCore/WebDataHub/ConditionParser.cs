/*
 * Evaluates condition strings that compare a value read from earlier responses with a literal.
 * Parser handles a single comparison (==, <>, >, <): it returns the current request when the
 * comparison holds. In its operator-free form it instead binds a resolved JSON token to a name.
 * MultConditionParser handles &&/|| combinations by loading each left-hand value into a one-row
 * DataTable and letting DataTable.Select evaluate the rewritten condition. Both resolve left-hand
 * sides through EncryptQtExpression.GetResponsebyExpr against the request collection, and both log
 * malformed parts rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 条件执行
    /// </summary>
    public class ConditionParser
    {
        /// <summary>
        /// Returns currentRequest when the condition is satisfied and null otherwise, with both out
        /// values null. The exception is the operator-free form, where a non-null result comes with
        /// itemName and jtoken filled in.
        /// </summary>
        public static RequestContext Parser(string condition, RequestContext currentRequest, RequestCollenction requests, out Newtonsoft.Json.Linq.JToken jtoken, out string itemName)
        {
            string oper = null;
            // The first operator found is the only one used; <> is tested before > and < because
            // it contains both characters.
            if (condition.Contains("=="))
            {
                oper = "==";
            }
            else if (condition.Contains("<>"))
            {
                oper = "<>";
            }
            else if (condition.Contains(">"))
            {
                oper = ">";
            }
            else if (condition.Contains("<"))
            {
                oper = "<";
            }
            if (!string.IsNullOrEmpty(oper))
            {
                // Splitting on the operator and trimming yields the left expression and the right
                // literal, e.g. "a.data == 5" gives ["a.data", "5"]; any further parts are
                // ignored.
                var conditions = condition.Split(new string[] { oper }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (conditions.Length < 2)
                {
                    LogEx.LogError("condition表达式错误:" + condition);
                }
                else
                {
                    string pattern;
                    // pattern is an out value that is then passed to GetJobjStrValue to read the
                    // string compared below.
                    var temp = EncryptQtExpression.GetResponsebyExpr(conditions[0], requests, out pattern);
                    if (temp != null)
                    {
                        string resValue = temp.GetJobjStrValue(pattern);
                        switch (oper)
                        {
                            case "==":
                                // Equality is case-insensitive. The literal null (any case)
                                // matches a missing value and '' matches an empty string, e.g.
                                // value "ABC" with right side "abc" passes.
                                if ((resValue == null && conditions[1].ToLower() == "null") || (resValue == "" && conditions[1] == "''") || (resValue?.ToLower() == conditions[1].ToLower()))
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                            case "<>":
                                // Passes when the value is non-empty and the right side is the
                                // literal null or '', or when the two texts differ ignoring case,
                                // e.g. "abc" <> "xyz".
                                if ((!string.IsNullOrEmpty(resValue) && (conditions[1] == "null" || conditions[1] == "''")) || (resValue?.ToLower() != conditions[1].ToLower()))
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                            case ">":
                                // Dates are compared first. Integers are tried only when either
                                // side fails to parse as a date, so two dates that are not ordered
                                // this way end the case without an integer check. Values that
                                // parse as neither never pass.
                                if (DateTime.TryParse(resValue, out DateTime dtTemp1) && DateTime.TryParse(conditions[1], out DateTime dtTemp2))
                                {
                                    if (dtTemp1 > dtTemp2)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                else if (int.TryParse(resValue, out int v1) && int.TryParse(conditions[1], out int v2) && v1 > v2)
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                            case "<":
                                // Same date-then-integer order as the > case, with the comparison
                                // reversed.
                                if (DateTime.TryParse(resValue, out DateTime dtTemp3) && DateTime.TryParse(conditions[1], out DateTime dtTemp4))
                                {
                                    if (dtTemp3 < dtTemp4)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                else if (int.TryParse(resValue, out int v1) && int.TryParse(conditions[1], out int v2) && v1 < v2)
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // An unresolved left side is logged and the method falls through to return
                        // null.
                        LogEx.LogError("condition表达式错误：" + condition);
                    }
                }
            }
            else
            {
                // With no operator, the condition is read as space-separated words. At least three
                // are needed: the third is resolved like a left-hand side, the first becomes
                // itemName, and the second is not inspected.
                string[] conditions = condition.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (conditions != null && conditions.Length > 2)
                {
                    string pattern;
                    var temp = EncryptQtExpression.GetResponsebyExpr(conditions[2], requests, out pattern);
                    if (temp != null)
                    {
                        itemName = conditions[0];
                        // jtoken receives the value read at pattern from the resolved result and
                        // goes back to the caller together with itemName.
                        jtoken = temp.GetJobjectValue(pattern);
                        return currentRequest;
                    }
                }
            }
            // Reached when no comparison held, the expression was malformed, or resolution failed.
            itemName = null;
            jtoken = null;
            return null;
        }

        /// <summary>
        /// 复合条件解析过滤
        /// a.data == 123 && b.data >3 && c.data < 4
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentRequest"></param>
        /// <param name="requests"></param>
        /// <returns></returns>
        public static bool MultConditionParser(string conditions, RequestContext currentRequest, RequestCollenction requests)
        {
            // Splitting on && and || only finds the atomic comparisons. The connectives stay in
            // the original text and are applied by the DataTable filter below, so and/or
            // precedence follows DataColumn expression rules.
            var arr = conditions.Split(new string[] { "&&", "||" }, StringSplitOptions.RemoveEmptyEntries);

            // lst pairs each resolved value with a DataColumn for it; dic maps each distinct
            // left-hand expression text to its generated column name.
            List<ComboxClass<string, System.Data.DataColumn>> lst = new List<ComboxClass<string, System.Data.DataColumn>>();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var condition in arr)
            {
                string oper = null;
                // Unlike Parser, "=" is tested first, so both = and == land here; splitting "a ==
                // 1" on "=" with empty entries removed still yields ["a", "1"].
                if (condition.Contains("="))
                {
                    oper = "=";
                }
                else if (condition.Contains("<>"))
                {
                    oper = "<>";
                }
                else if (condition.Contains(">"))
                {
                    oper = ">";
                }
                else if (condition.Contains("<"))
                {
                    oper = "<";
                }
                if (!string.IsNullOrEmpty(oper))
                {
                    var parts = condition.Split(new string[] { oper }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    if (parts.Length < 2)
                    {
                        LogEx.LogError("condition表达式错误:" + condition);
                    }
                    else
                    {
                        string pattern;
                        var temp = EncryptQtExpression.GetResponsebyExpr(parts[0], requests, out pattern);
                        if (temp != null)
                        {
                            string resValue = temp.GetJobjStrValue(pattern);
                            string colName = null;
                            if (dic.ContainsKey(parts[0]))
                            {
                                colName = dic[parts[0]];
                            }
                            else
                            {
                                // "col" plus a 32-hex-digit GUID gives a column name that starts
                                // with a letter and needs no escaping inside a filter expression.
                                colName = "col" + Guid.NewGuid().ToString("N");
                                dic.Add(parts[0], colName);
                            }
                            switch (oper)
                            {
                                case "=":
                                case "<>":
                                    // Equality and inequality compare as text, so the column is
                                    // typed string.
                                    lst.Add(new ComboxClass<string, System.Data.DataColumn>
                                    {
                                        v1 = resValue,
                                        v2 = new System.Data.DataColumn(colName, typeof(string))
                                    });
                                    break;
                                case ">":
                                case "<":
                                    // The column type follows what both sides parse as: DateTime
                                    // if both are dates, otherwise int if both are integers. If
                                    // they parse as neither, no column is added for this part.
                                    if (DateTime.TryParse(resValue, out DateTime dtTemp1) && DateTime.TryParse(parts[1], out DateTime dtTemp2))
                                    {
                                        lst.Add(new ComboxClass<string, System.Data.DataColumn>
                                        {
                                            v1 = resValue,
                                            v2 = new System.Data.DataColumn(colName, typeof(DateTime))
                                        });
                                        break;
                                    }
                                    if (int.TryParse(resValue, out int v1) && int.TryParse(parts[1], out int v2))
                                    {
                                        lst.Add(new ComboxClass<string, System.Data.DataColumn>
                                        {
                                            v1 = resValue,
                                            v2 = new System.Data.DataColumn(colName, typeof(int))
                                        });
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            LogEx.LogError("condition表达式错误：" + condition);
                        }
                    }
                }
                else
                {
                    LogEx.LogError("condition表达式错误:" + condition);
                }
            }
            if (lst.Any())
            {
                // One row holds every resolved value, so Select returns either that row or
                // nothing.
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.AddRange(lst.Select(x => x.v2).ToArray());

                System.Data.DataRow row = dt.NewRow();
                foreach (var item in lst)
                {
                    row[item.v2.ColumnName] = item.v1;
                }
                dt.Rows.Add(row);

                // Rewrites the original condition into DataColumn expression syntax: == becomes =,
                // && and || become and/or, and each left-hand text is replaced by its column name.
                // Right-hand literals pass through unchanged, so they must already be valid in
                // that syntax (strings in single quotes).
                string filterExpress = conditions.Replace("==", "=").Replace("&&", " and ").Replace("||", " or ");
                foreach (var item in dic)
                {
                    filterExpress = filterExpress.Replace(item.Key, item.Value);
                }
                var rows = dt.Select(filterExpress);
                // True when the single row satisfies the filter.
                return rows != null && rows.Length > 0;
            }
            // No comparison produced a column, e.g. every part was malformed or unresolved.
            return false;
        }
    }
}
