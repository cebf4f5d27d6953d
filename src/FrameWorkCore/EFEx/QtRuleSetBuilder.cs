/*
 * Turns a list of RuleSetValue filter rules into one text where-clause, either in a dynamic-LINQ
 * style or, through a second pass of text rewrites, in DataTable filter syntax. In/not-in/mc rules
 * are first split into one rule per comma-separated value under a fresh group, so every rule then
 * becomes one comparison. Rules are ordered by SortId or by Group, joined with each rule's Logic,
 * and wrapped in parentheses per group name. Optional model types drop unknown fields, map display
 * values to keys and decide whether a value is written unquoted as a number. The rules passed in
 * are modified in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.EFEx
{
    public static class QtRuleSetBuilder
    {
        /// <summary>
        /// 为DataTable构造条件查询
        /// </summary>
        /// <param name="ruleSetValues"></param>
        /// <returns></returns>
        public static string BuildSqlWhereByRuleForDataTable(List<RuleSetValue> ruleSetValues, Type type = null)
        {
            //文本化部分条件
            var where = BuildSqlWhereByRule(ruleSetValues,type).Replace("\"", "\'").Replace("==", "=")
                   .Replace("!=", "<>").ToString();
            // DataTable filters compare with NULL only through IS [NOT] NULL
            where = Regex.Replace(where, @"\s*<>\s*NULL\b", " IS NOT NULL", RegexOptions.IgnoreCase);
            where = Regex.Replace(where, @"\s*=\s*NULL\b", " IS NULL", RegexOptions.IgnoreCase);
            //包含
            where = Regex.Replace(where, @"(?<item>[\w|!]*?).Contains\((?<value>.*?')\)",
                m => {
                    // Group 1 is the field, group 2 the quoted value; for a negated field the
                    // leading "!" is removed and Substring strips the outer quotes, so
                    // !Name.Contains('ab') becomes Name not like '*ab*'.
                    return (!m.Groups[1].Value.StartsWith("!")) ? m.Groups[1].Value + " like '*" + m.Groups[2].Value.Trim().Replace("\'", "") + "*'" : m.Groups[1].Value.Trim().Remove(0, 1).Trim()+ " not like '*" + m.Groups[2].Value.Trim().Substring(1, m.Groups[2].Value.Trim().Length-2) + "*'";
                });
            where = Regex.Replace(where, @"(?<item>[\w|!]*?).StartsWith\((?<value>.*?')\)",
                m => {
                    // StartsWith puts the wildcard only at the end, e.g. Name.StartsWith('ab')
                    // becomes Name like 'ab*'.
                    return (!m.Groups[1].Value.StartsWith("!")) ? m.Groups[1].Value + " like '" + m.Groups[2].Value.Trim().Replace("\'", "") + "*'" : m.Groups[1].Value.Trim().Remove(0, 1).Trim() + " not like '" + m.Groups[2].Value.Trim().Substring(1, m.Groups[2].Value.Trim().Length-2) + "*'";
                });
            where = Regex.Replace(where, @"(?<item>[\w|!]*?).EndsWith\((?<value>.*?')\)",
                m => {
                    // EndsWith puts the wildcard only at the start, e.g. Name.EndsWith('ab')
                    // becomes Name like '*ab'.
                    return (!m.Groups[1].Value.StartsWith("!")) ? m.Groups[1].Value + " like '*" + m.Groups[2].Value.Trim().Replace("\'", "") + "'" : m.Groups[1].Value.Trim().Remove(0, 1).Trim() + " not like '*" + m.Groups[2].Value.Trim().Substring(1, m.Groups[2].Value.Trim().Length-2) + "'";
                });
            // Example: an mc rule on Name with value ab is built as (Name!=NULL AND
            // Name.Contains("ab") ), and the rewrites above turn it into (Name IS NOT NULL AND
            // Name like '*ab*' ).
            return where;
        }

        /// <summary>
        /// 构造查询
        /// </summary>
        /// <param name="ruleSetValues">条件</param>
        /// <param name="convertValueType">用来进行转换Value的类型</param>
        /// <param name="filterModelType">用来进行过滤字段的类型</param>
        /// <returns></returns>
        public static StringBuilder BuildSqlWhereByRule(List<RuleSetValue> ruleSetValues, Type convertValueType = null, Type filterModelType = null)
        {
            // Expansion happens before field filtering, so every value split from one in-list is
            // kept or dropped together.
            ruleSetValues = ConvertInNotIn(ruleSetValues);
            if (convertValueType != null)
            {
                // Rules whose field is not a property of convertValueType are removed. When
                // filterModelType falls back to this type, the property lookup in
                // PropertyIsDecimal therefore finds a property for each remaining rule.
                ruleSetValues = ruleSetValues.Where(m => ReflectionTool.GetPropertyInfoFromCache(convertValueType, m.FiledValue) != null).ToList();
            }
            filterModelType = filterModelType ?? convertValueType;
            foreach (var ruleSetValue in ruleSetValues)
            {
                // Empty entries are removed from the comma list, so "g1,,g2," becomes "g1,g2" and
                // a missing group becomes "". Later steps split Group without a null check.
                if (!string.IsNullOrEmpty(ruleSetValue.Group))
                {
                    var groups = ruleSetValue.Group.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    ruleSetValue.Group = string.Join(",", groups);
                }
                else
                {
                    ruleSetValue.Group = "";
                }
            }
            List<RuleSetValue> ruleSetForSort = ruleSetValues;
            // Any positive SortId switches ordering to SortId; otherwise rules are ordered by
            // Group text, which keeps members of one group next to each other. OrderBy is stable,
            // so ties keep input order.
            if (ruleSetValues.Sum(m => m.SortId) > 0)
            {
                ruleSetForSort = ruleSetValues.OrderBy(a => a.SortId).ToList();
            }
            else
            {
                ruleSetForSort = ruleSetValues.OrderBy(a => a.Group).ToList();
            }
            var strWhere = new StringBuilder();
            List<string> groupSigns = new List<string>();
            for (int i = 0; i < ruleSetForSort.Count; i++)//遍历规则集
            {
                RuleSetValue sortRuleSetValue = ruleSetForSort[i];
                // sdiff means "at least N days ago": Val 7 becomes the current local time minus 7
                // days as current-culture text, and Op becomes <=. A non-numeric Val throws.
                if (sortRuleSetValue.Op == "sdiff")
                {
                    double n = 0;
                    if (double.TryParse(sortRuleSetValue.Val, out n))
                    {
                        sortRuleSetValue.Val = DateTime.Now.AddDays(n * -1).ToString();
                        sortRuleSetValue.Op = "<=";
                    }
                    else
                    {
                        throw new Exception("rule val '" + sortRuleSetValue.Val + "' set error");
                    }
                }
                // ediff is the mirror case: Val 3 becomes now plus 3 days and Op becomes >=.
                if (sortRuleSetValue.Op == "ediff")
                {
                    double n = 0;
                    if (double.TryParse(sortRuleSetValue.Val, out n))
                    {
                        sortRuleSetValue.Val = DateTime.Now.AddDays(n).ToString();
                        sortRuleSetValue.Op = ">=";
                    }
                    else
                    {
                        throw new Exception("rule val '" + sortRuleSetValue.Val + "' set error");
                    }
                }
                // The first rule's Logic is never written, so the clause cannot start with and/or.
                if (i > 0)//添加组合方式
                {
                    strWhere.Append(sortRuleSetValue.Logic + " ");
                }
                var groups = sortRuleSetValue.Group.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var gr in groups)
                {
                    // "(" is written only the first time a group name is met; groupSigns records
                    // every name seen, duplicates included, so a later rule of the same group adds
                    // no further parenthesis.
                    if (!groupSigns.Contains(gr))
                    {
                        strWhere.Append("(");
                    }
                    groupSigns.Add(gr);
                }
                bool canOrigioValue = RebuildCondition(convertValueType, filterModelType, sortRuleSetValue);
                var finalVal = sortRuleSetValue.Val;
                // A value is left unquoted only when the filter type's property is numeric and the
                // value parses as an invariant-culture decimal. Val reads after RebuildCondition,
                // so a value already mapped by ConvertValueAttribute is the one tested: 5 on an
                // int property stays 5, and abc is quoted.
                if (canOrigioValue && !decimal.TryParse(finalVal, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    canOrigioValue = false;
                }
                if (!canOrigioValue)
                {
                    if (!string.IsNullOrEmpty(finalVal))
                    {
                        // Inner double quotes are doubled, so a"b becomes "a""b". An empty or null
                        // value becomes "", which BuildCondition checks for.
                        finalVal = "\"" + finalVal.Replace("\"", "\"\"") + "\"";
                    }
                    else
                    {
                        finalVal = "\"\"";
                    }
                }
                // BuildCondition gets both the formatted value and the raw Val, but only the
                // formatted value is written into the text.
                strWhere.Append(BuildCondition(sortRuleSetValue.FiledValue, sortRuleSetValue.Op, finalVal, sortRuleSetValue.Val));
                foreach (var gr in groups)
                {
                    if (gr != "")
                    {
                        if (groupSigns.Contains(gr))
                        {
                            // ")" closes a group after its last consecutive member: the rule is
                            // last overall, or the next rule's Group does not list the same name.
                            if (i == ruleSetForSort.Count - 1 || !ruleSetForSort[i + 1].Group.Split(',').Contains(gr))
                            {
                                strWhere.Append(")");
                            }
                        }
                    }
                }
                strWhere.Append(" ");
            }
            // Example: B == x (no group) and A in "1,2" give, after sorting by Group, B == "x" and
            // ( A == "1" or  A == "2"), with extra spaces around the parts.
            return strWhere;
        }

        private static List<RuleSetValue> ConvertInNotIn(List<RuleSetValue> ruleSetValues)
        {
            List<RuleSetValue> newRuleSetValues = new List<RuleSetValue>();
            foreach (RuleSetValue ruleSetValue in ruleSetValues)
            {
                // Op is lowercased on the caller's objects, so later comparisons such as "sdiff"
                // or "bw" only match lowercase spellings.
                ruleSetValue.Op = ruleSetValue.Op?.ToLower();
                if (ruleSetValue.Op == "in")
                {
                    // in becomes equality checks joined by or, and not in becomes inequality
                    // checks joined by and; e.g. Val "1,2" with ni gives A <> 1 and A <> 2.
                    newRuleSetValues.AddRange(ConvertByCore(ruleSetValue, "==", "or"));
                }
                else if (ruleSetValue.Op == "ni" || ruleSetValue.Op == "notin" || ruleSetValue.Op == "not in")
                {
                    newRuleSetValues.AddRange(ConvertByCore(ruleSetValue, "<>", "and"));
                }
                else if (ruleSetValue.Op == "mc")
                {
                    // mc becomes one contains-check (⊂) per value, joined by or.
                    newRuleSetValues.AddRange(ConvertByCore(ruleSetValue, "⊂", "or"));
                }
                else
                {
                    newRuleSetValues.Add(ruleSetValue);
                }
            }
            return newRuleSetValues;
        }

        private static List<RuleSetValue> ConvertByCore(RuleSetValue ruleSetValue, string replaceOperation, string replaceLogic)
        {
            List<RuleSetValue> ruleSetValues = new List<RuleSetValue>();
            // A single value (no comma, or only one non-empty part) keeps the original rule object
            // and only replaces its Op.
            if (CheckCanConvert(ruleSetValue))
            {
                ruleSetValue.Op = replaceOperation;
                ruleSetValues.Add(ruleSetValue);
            }
            else
            {
                string[] splitVals = ruleSetValue.Val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // All split values share a new GUID group prefixed to the original groups, so they
                // are wrapped in their own parentheses inside any outer group. The first keeps the
                // original Logic, which joins it to the preceding rule.
                string groupNo = Guid.NewGuid().ToString("N");
                for (int i = 0; i < splitVals.Length; i++)
                {
                    ruleSetValues.Add(new RuleSetValue()
                    {
                        FiledValue = ruleSetValue.FiledValue,
                        Group = groupNo + "," + ruleSetValue.Group,
                        Logic = (i == 0) ? ruleSetValue.Logic : replaceLogic,
                        Op = replaceOperation,
                        Val = splitVals[i],
                        SortId = ruleSetValue.SortId
                    });
                }
            }
            return ruleSetValues;
        }

        private static bool CheckCanConvert(RuleSetValue ruleSetValue)
        {
            // Returns true for null, empty or single-value text; for example "5," splits into one
            // non-empty part and is not expanded.
            if (string.IsNullOrEmpty(ruleSetValue.Val) || !ruleSetValue.Val.Contains(',') || ruleSetValue.Val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length <= 1)
            {
                return true;
            }
            return false;
        }

        private static bool RebuildCondition(Type convertValueType, Type filterModelType, RuleSetValue sortRuleSetValue)
        {
            bool isDecimal = PropertyIsDecimal(filterModelType, sortRuleSetValue);
            // The numeric check runs before the value mapping, so isDecimal depends only on the
            // property type, not on the mapped value.
            PropertyHasConvertValue(convertValueType, sortRuleSetValue);
            return isDecimal;
        }

        private static void PropertyHasConvertValue(Type convertValueType, RuleSetValue sortRuleSetValue)
        {
            if (convertValueType != null)
            {
                PropertyInfo mpinfo = ReflectionTool.GetPropertyInfoFromCache(convertValueType, sortRuleSetValue.FiledValue);
                ConvertValueAttribute conAttribues = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(mpinfo);
                if (conAttribues != null)
                {
                    var keyNameDictionary = conAttribues.GetKeyNameDictionary();
                    // If a display name in the attribute's dictionary equals Val, Val is replaced
                    // by the first matching key; otherwise it is left as given.
                    if (keyNameDictionary.Any(a => a.Value == sortRuleSetValue.Val))
                    {
                        sortRuleSetValue.Val = keyNameDictionary.First(a => a.Value == sortRuleSetValue.Val).Key;
                    }
                }
            }
        }

        private static bool PropertyIsDecimal(Type filterModelType, RuleSetValue sortRuleSetValue)
        {
            bool isDecimal = false;
            if (filterModelType != null)
            {
                var mpinfoForFilter = ReflectionTool.GetPropertyInfoFromCache(filterModelType, sortRuleSetValue.FiledValue);
                // Only decimal and int, nullable or not, count as numeric; other types such as
                // long or double are quoted.
                isDecimal = mpinfoForFilter.PropertyType == typeof(decimal) || mpinfoForFilter.PropertyType == typeof(decimal?) || mpinfoForFilter.PropertyType == typeof(int) || mpinfoForFilter.PropertyType == typeof(int?);
                if (isDecimal)
                {
                    switch (sortRuleSetValue.Op)
                    {
                        // A contains-check on a numeric field is turned into plain equality, and a
                        // not-contains-check into inequality.
                        case "⊂":
                            sortRuleSetValue.Op = "==";
                            break;
                        case "⊄":
                            sortRuleSetValue.Op = "<>";
                            break;
                    }
                }
            }
            return isDecimal;
        }

        private static string BuildCondition(string filedValue, string op, string val, string oraValue)
        {
            switch (op)
            {
                case "⊂":
                    // The null test guards the Contains call, so rows with a null field do not
                    // match.
                    return string.Format("({0}!=NULL AND {0}.Contains({1}) ) ", filedValue, val);
                case "⊄":
                    // The negated form also matches rows where the field is null.
                    return string.Format("({0}==NULL OR !{0}.Contains({1}) ) ", filedValue, val);
                case "<>":
                    // Not-equal to an empty string also requires the field to be non-null.
                    if (val == "\"\"")
                    {
                        return " (" + filedValue + " " + op.Replace("<>", "!=") + " " + val + "  and " + filedValue + "!=null ) ";
                    }
                    break;
                case "==":
                    // Equal to an empty string also matches a null field.
                    if (val == "\"\"")
                    {
                        return " (" + filedValue + " " + op.Replace("<>", "==") + " " + val + "  or " + filedValue + "==null ) ";
                    }
                    break;
                // bw and ew put a null check before StartsWith or EndsWith, like the contains
                // form.
                case "bw":
                    return " (" + filedValue + " !=NULL AND " + filedValue + ".StartsWith(" + val + ") )";
                case "ew":
                    return " (" + filedValue + " !=NULL AND " + filedValue + ".EndsWith(" + val + ") )";
                default:
                    // Other operators are written as given, except that ≥ and ≤ become >= and <=.
                    return " " + filedValue + " " + op.Replace("≥", ">=").Replace("≤", "<=") + " " + val;
            }
            // Reached for == or <> with a non-empty value; <> is written as != here, and
            // BuildSqlWhereByRuleForDataTable turns it back into <>.
            return " " + filedValue + " " + op.Replace("<>", "!=") + " " + val;
        }
    }
}
