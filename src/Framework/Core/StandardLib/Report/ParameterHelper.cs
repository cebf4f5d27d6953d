/*
 * Expands permission placeholders in report SQL text into filter fragments built from the
 * logged-in user's domains, identity, service-provider, owner, customer and vendor rights. The
 * @replace_xx(field) markers are handled first, then the plain @user...@ tokens, with a recursive
 * call while replace markers or the uuid token remain. Finally, @authoriz_kind(field) markers are
 * matched through a regular expression. User string values are quoted with single quotes doubled
 * before insertion, while field names are copied from the SQL text as written.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Allevik.FrameWorkCore.CommonModels;

namespace Allevik.Framework.Core.StandardLib.Report
{
    public static class ParameterHelper
    {
        public static string ReplaceParameter(string sql, DTO_LOGIN_USER_INFO user)
        {
            #region 替换部门权限

            if (sql.Contains("@replace_dm("))
            {
                //查询替换部门权限
                var dmindex = sql.IndexOf("@replace_dm(", StringComparison.Ordinal);
                // Only the first occurrence is located; 12 is the length of "@replace_dm(", so the
                // text up to the next ')' is the column. Example: "@replace_dm(t.DOMAIN)" with
                // domains A and B becomes " and t.DOMAIN in ('A','B') ", and with no domains a
                // single space. Replace swaps every identical occurrence at once.
                var dmenindex = sql.IndexOf(")", dmindex, StringComparison.Ordinal);
                var dmareastr = sql.Substring(dmindex, dmenindex - dmindex + 1);
                if (user.AllDomain.Any())
                {
                    var domainSql = " and " + sql.Substring(dmindex + 12, dmenindex - (dmindex + 12)) + " in ({0}) ";
                    sql = sql.Replace(dmareastr, string.Format(domainSql, user.AllDomain.Aggregate("",
                        (current, str) => current + "'" + EscapeSqlValue(str) + "',").TrimEnd(',')));
                }
                else
                {
                    sql = sql.Replace(dmareastr, @" ");
                }

            }

            #endregion

            #region 替换服务提供商权限

            if (sql.Contains("@replace_sp("))
            {
                sql = ReplaceServiceProvider(sql, user);
            }

            #endregion

            #region 替换客户权限

            if (sql.Contains("@replace_cu("))
            {
                var dmindex = sql.IndexOf("@replace_cu(", StringComparison.Ordinal);
                var dmenindex = sql.IndexOf(")", dmindex, StringComparison.Ordinal);
                var dmareastr = sql.Substring(dmindex, dmenindex - dmindex + 1);
                // A filter is added only when UserIdentity is "10" and a CustomerGID is set; for
                // any other user the marker is dropped and the query is not narrowed by customer.
                if (user.UserIdentity == "10" && !string.IsNullOrEmpty(user.CustomerGID))
                {
                    var domainSql = " and " + sql.Substring(dmindex + 12, dmenindex - (dmindex + 12)) + "='{0}' ";
                    sql = sql.Replace(dmareastr, string.Format(domainSql, EscapeSqlValue(user.CustomerGID)));
                }
                else
                {
                    sql = sql.Replace(dmareastr, @" ");
                }

            }

            #endregion

            #region 替换权限客户编码
            if (sql.Contains("@useruuid@"))
            {
                sql = sql.Replace("@useruuid@", user.UserInfoId.ToString());
            }
            if (sql.Contains("@userloginid@"))
            {
                sql = sql.Replace("@userloginid@", EscapeSqlValue(user.UserID));
            }
            if (sql.Contains("@userloginname@"))
            {
                sql = sql.Replace("@userloginname@", EscapeSqlValue(user.UserName));
            }
            if (sql.Contains("@userttid@"))
            {
                sql = sql.Replace("@userttid@", EscapeSqlValue(user.TTID));
            }
            #endregion

            // A second marker of the same kind with a different field survives one pass because
            // only the first occurrence is located, so the method calls itself until none of these
            // markers remain.
            if (sql.Contains("@replace_dm(") || sql.Contains("@replace_sp(") || sql.Contains("@replace_cu(") ||
                sql.Contains("@useruuid@"))
            {
                sql = ReplaceParameter(sql, user);
            }

            #region 替换Authoriz权限

            // Group 1 is the kind, matched case-insensitively, and group 2 the field text up to
            // the first ')'; "@authoriz_owner(t.OWNER_ID)" gives "owner" and "t.OWNER_ID".
            var regAuthoriz =
                new Regex(@"@authoriz_(?:([a-z]+)\(((?:\S\.)?[^)]+)\))", RegexOptions
                    .IgnoreCase);

            var matAuthoriz = regAuthoriz.Matches(sql);
            var hasReplace = new System.Collections.Generic.List<string>();
            // A null USER_AUTHORITY_ALL leaves this list null, which the condition builders treat
            // as having no blanket code.
            var userAuthority = user.USER_AUTHORITY_ALL?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            foreach (var authoriz in matAuthoriz)
            {
                // Replace swaps all identical occurrences, so later matches of the same text are
                // skipped via hasReplace; an unknown kind leaves replaceValue empty and simply
                // removes the marker.
                if (authoriz is Match { Success: true } ma && ma.Groups.Count == 3 &&
                    !hasReplace.Contains(ma.Groups[0].ToString()))
                {
                    var replaceValue = string.Empty;
                    var authField = ma.Groups[2].ToString();
                    switch (ma.Groups[1].ToString().ToLower())
                    {
                        case "owner":
                            replaceValue = GetOwnerAuthFilterCondition(authField, userAuthority, user);
                            break;
                        case "customer":
                            replaceValue = GetCustomerAuthFilterCondition(authField, userAuthority, user);
                            break;
                        case "vendor":
                            replaceValue = GetVendorAuthFilterCondition(authField, userAuthority, user);
                            break;
                    }

                    //保证所有位置都被替换
                    sql = sql.Replace(ma.Groups[0].ToString(), replaceValue);
                    hasReplace.Add(ma.Groups[0].ToString());
                }
            }

            #endregion


            return sql;
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes so the value stays inside its quoted literal; null stays null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Users whose identity is not "20", or whose authority list contains "40", get the marker
        /// removed with no filter. Otherwise listed service-provider rights win, then the user's
        /// own ServiceProviderGID, and with neither, " and 1 = 2 " makes the query return no rows.
        /// </summary>
        private static string ReplaceServiceProvider(string sql, DTO_LOGIN_USER_INFO user)
        {
            //查询替换服务提供商权限
            var dmindex = sql.IndexOf("@replace_sp(", StringComparison.Ordinal);
            var dmenindex = sql.IndexOf(")", dmindex, StringComparison.Ordinal);
            var dmareastr = sql.Substring(dmindex, dmenindex - dmindex + 1);
            var field = sql.Substring(dmindex + 12, dmenindex - (dmindex + 12));
            if (user.UserIdentity != "20")
            {
                sql = sql.Replace(dmareastr, @" ");
                return sql;
            }

            if (user.USER_AUTHORITY_ALL != null &&
                user.USER_AUTHORITY_ALL.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains("40"))
            {
                sql = sql.Replace(dmareastr, @" ");
                return sql;
            }

            var spList = user.GetListServiceProviderRight().Select(s => s.SERVICE_PROVIDER_GID).ToList();
            string domainSql;
            if (spList is { Count: > 0 })
            {
                domainSql = string.Format(" and {0} IN ('{1}') ", field, string.Join("','", spList.Select(EscapeSqlValue)));
            }
            else if (!string.IsNullOrEmpty(user.ServiceProviderGID))
            {
                domainSql = string.Format(" and {0}='{1}' ", field, EscapeSqlValue(user.ServiceProviderGID));
            }
            else
            {
                domainSql = " and 1 = 2 ";
            }

            sql = sql.Replace(dmareastr, domainSql);
            return sql;

        }

        /// <summary>
        /// Same pattern in all three builders: a blanket code in the authority list ("10" here,
        /// "20" for customers, "30" for vendors) yields " 1=1 ", an empty rights list yields " 1=2
        /// ", otherwise an IN list such as " t.OWNER_ID IN ('O1','O2') ". No leading "and" is
        /// added, so the SQL must supply its own connector.
        /// </summary>
        private static string GetOwnerAuthFilterCondition(string field, System.Collections.Generic.List<string> userAuthority,
            DTO_LOGIN_USER_INFO user)
        {
            if (userAuthority != null && userAuthority.Contains("10"))
            {
                return " 1=1 ";
            }

            var list = user.GetListOwnerRight().Select(x => x.OWNER_ID).ToList();
            if (list.Count == 0)
            {
                return " 1=2 ";
            }
            return string.Format(" {0} IN ('{1}') ", field, string.Join("','", list.Select(EscapeSqlValue)));

        }

        private static string GetCustomerAuthFilterCondition(string field, System.Collections.Generic.List<string> userAuthority,
            DTO_LOGIN_USER_INFO user)
        {
            if (userAuthority != null && userAuthority.Contains("20"))
            {
                return " 1=1 ";
            }

            var list = user.GetListCustomerRight().Select(x => x.CUSTOMER_ID).ToList();
            if (list.Count == 0)
            {
                return " 1=2 ";
            }
            return string.Format(" {0} IN ('{1}') ", field, string.Join("','", list.Select(EscapeSqlValue)));
        }

        private static string GetVendorAuthFilterCondition(string field, System.Collections.Generic.List<string> userAuthority,
            DTO_LOGIN_USER_INFO user)
        {
            if (userAuthority != null && userAuthority.Contains("30"))
            {
                return " 1=1 ";
            }

            var list = user.GetListVendorRight().Select(x => x.VENDOR_ID).ToList();
            if (list.Count == 0)
            {
                return " 1=2 ";
            }
            return string.Format(" {0} IN ('{1}') ", field, string.Join("','", list.Select(EscapeSqlValue)));
        }
    }
}
