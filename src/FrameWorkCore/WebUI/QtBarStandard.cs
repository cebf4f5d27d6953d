/*
 * Two nested status bar models store their dates as DateTime fields behind string properties.
 * Every setter parses with DateTime.TryParse. Every getter prints yyyy-MM-dd HH:mm:ss, or an empty
 * string while the field still holds DateTime.MinValue. Only StrongStatusBarPara.date changes the
 * value: it converts from the machine's local zone into the login user's SHOW_TIME_ZONE when that
 * is set.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Allevik.FrameWorkCore.UserSession;
using Allevik.Framework.Core.StandardLib.Utility;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 原始状态栏标准
    /// </summary>
    public static class QtBarStandard
    {
        public class StatusBarPara
        {
            /// <summary>
            /// 排序
            /// </summary>
            public int sort { get; set; }

            /// <summary>
            /// 状态
            /// </summary>
            public string status { get; set; }

            /// <summary>
            /// DateTime.MinValue means no date, and the getter shows it as an empty string rather
            /// than the year-one timestamp.
            /// </summary>
            private DateTime _date = DateTime.MinValue;

            /// <summary>
            /// 状态日期
            /// </summary>
            public String date
            {
                get
                {
                    if (_date == DateTime.MinValue)
                    {
                        return "";
                    }
                    // Fractional seconds are not printed, so a value written back through the
                    // setter loses them.
                    return _date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    // When parsing fails, including on null or empty text, TryParse writes
                    // DateTime.MinValue, so bad input clears the date instead of keeping the old
                    // one.
                    DateTime.TryParse(value, out _date);
                }
            }

            private DateTime _showdate = DateTime.MinValue;
            /// <summary>
            /// 显示日期
            /// </summary>
            public string showdate
            {
                get
                {
                    if (_showdate == DateTime.MinValue)
                    {
                        return "";
                    }
                    return _showdate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    // Same rule as date: an unparseable value resets showdate to empty.
                    DateTime.TryParse(value, out _showdate);
                }
            }

            /// <summary>
            /// 操作人
            /// </summary>
            public string by { get; set; }


        }

        public class StrongStatusBarPara
        {
            /// <summary>
            /// 排序
            /// </summary>
            public int sort { get; set; }

            /// <summary>
            /// 状态
            /// </summary>
            public string status { get; set; }

            private DateTime _date = DateTime.MinValue;

            /// <summary>
            /// 状态日期
            /// </summary>
            public string date
            {
                get
                {
                    if (_date == DateTime.MinValue)
                    {
                        return "";
                    }

                    // DateTime is a value type, so converting this copy leaves _date in local
                    // time, and every read converts it again.
                    DateTime date = _date;
                    var user = UserContext.GetLoginUser();
                    // Conversion happens only for a logged-in user whose SHOW_TIME_ZONE is
                    // non-empty; otherwise the local value is printed, as in the other getters.
                    if (user != null && user.SHOW_TIME_ZONE != null && user.SHOW_TIME_ZONE != "")
                        date = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Local, TimeZoneHelper.FindSystemTimeZoneByAnyId(user.SHOW_TIME_ZONE));
                    // showstartdate and showenddate below are not zone-converted, so for the same
                    // user they can be in a different zone from date.
                    return date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    DateTime.TryParse(value, out _date);
                }
            }

            private DateTime _showstartdate = DateTime.MinValue;
            /// <summary>
            /// 显示的开始日期
            /// </summary>
            public string showstartdate
            {
                get
                {
                    if (_showstartdate == DateTime.MinValue)
                    {
                        return "";
                    }
                    return _showstartdate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    DateTime.TryParse(value, out _showstartdate);
                }
            }

            private DateTime _showenddate = DateTime.MinValue;
            /// <summary>
            /// 显示时,当前状态继续持续的终止时间
            /// </summary>
            public string showenddate
            {
                get
                {
                    if (_showenddate == DateTime.MinValue)
                    {
                        return "";
                    }
                    return _showenddate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    // An unparseable end time clears the field, and the getter then returns an
                    // empty string.
                    DateTime.TryParse(value, out _showenddate);
                }
            }

            /// <summary>
            /// 操作人
            /// </summary>
            public string by { get; set; }


        }
    }
}
