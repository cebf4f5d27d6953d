/*
 * Static, stateless string helpers for validation and cleanup. Validation starts from a
 * DTOEditAttribute: GetCharacterType resolves a CharacterType. That type then goes either to
 * GetValidateRule and BuidValidateAtt, which produce attribute text with an unanchored pattern, or
 * to GetValidateMessage, which does a server-side check on a cell value. Both routes pass their
 * messages through C.R. The remaining methods rewrite SQL text (ProcessSQL with GetEchoNum), mask
 * or strip characters, choose a language code from a phone prefix, and check SQL object names.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.Utility
{
    public class StringUtil
    {

        /// <summary>
        /// 根据attr属性判断字符类型；（使用验证类型，  正则表达式 设置优先级高于 字符类型）
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        public static CharacterType GetCharacterType(DTOEditAttribute attr)
        {
            // The validate flags take priority over attr.CharacterType and are checked in this
            // order. An attribute with both ValidateIsEmail and ValidateIsMobile set yields Email,
            // and ValidateSpecialCharacter maps to Code128.
            if (attr.ValidateIsEmail)
            {
                return CharacterType.Email;
            }
            else if (attr.ValidateIsMobile)
            {
                return CharacterType.Mobile;
            }
            else if (attr.ValidateIsPeriod)
            {
                return CharacterType.Period;
            }
            else if (attr.ValidateSpecialCharacter)
            {
                return CharacterType.Code128;
            }

            return attr.CharacterType;
        }

        /// <summary>
        /// 根据attr获取相关验证规则及属性；
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        public static string GetValidateAtt(DTOEditAttribute attr)
        {
            var cType = GetCharacterType(attr);
            return BuidValidateAtt(cType);
        }

        /// <summary>
        /// 根据字符类型  获取验证规则
        /// </summary>
        /// <param name="cType"></param>
        /// <param name="cellValue"></param>
        /// <returns></returns>
        public static string GetValidateMessage(CharacterType cType, string cellValue)
        {
            string validateMessage = string.Empty;
            // A null or empty value passes every type, since an empty string means no error.
            if (string.IsNullOrEmpty(cellValue))
            {
                return validateMessage;
            }

            // Each regex case sets the message only on a mismatch, and types with no case, such as
            // None, give no message. These patterns are kept apart from those in GetValidateRule,
            // so changing a type's rule means editing both switches.
            switch (cType)
            {
                case CharacterType.Simple: if (!Regex.IsMatch(cellValue, "^[a-zA-Z0-9]*$")) { validateMessage = "请输入字母和数字"; } break;
                case CharacterType.Email: if (!Regex.IsMatch(cellValue, @"^([\w-]+(?:\.[\w-]+)*)@((?:[\w-]+\.)*\w[\w-]{0,66})\.([a-zA-Z]{2,6}(?:\.[a-zA-Z]{2})?)")) { validateMessage = "邮箱格式错误"; } break;
                case CharacterType.Mobile: if (!Regex.IsMatch(cellValue, @"^[0-9\-\+]*$")) { validateMessage = "手机号码格式错误"; } break;
                case CharacterType.Period: if (!Regex.IsMatch(cellValue, @"^\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}")) { validateMessage = "时间段格式错误"; } break;
                case CharacterType.Code39: if (!Regex.IsMatch(cellValue, @"^[a-zA-Z0-9\-\.\s\+\%_]*$")) { validateMessage = "请输入字母数字短横线小数点"; } break;
                case CharacterType.Code128: if (!Regex.IsMatch(cellValue, @"^[a-zA-Z0-9\u4e00-\u9fa5\-\.\(\)\[\]\（\）\【\】\—\s\/_]*$")) { validateMessage = "请输入字母数字短横线中文小数点括号"; } break;
                case CharacterType.Number: if (!Regex.IsMatch(cellValue, "^[0-9]*$")) { validateMessage = "请输入数字"; } break;
                case CharacterType.PostCode: if (!Regex.IsMatch(cellValue, @"^\d{6}$")) { validateMessage = "邮编错误"; } break;
                // Complex uses no regex: "a,b" gets the message and "a;b" passes.
                case CharacterType.Complex: if (cellValue.Contains(",")) { validateMessage = "不能输入逗号"; } break;
            }

            // Only a non-empty message goes through C.R; the empty no-error result is returned as
            // is.
            if (!string.IsNullOrEmpty(validateMessage)) { return C.R(validateMessage); }

            return validateMessage;
        }

        /// <summary>
        /// 创建验证属性
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public static string BuidValidateAtt(CharacterType character)
        {
            if (character == CharacterType.None)
            {
                return "";
            }
            var validateRule = GetValidateRule(character);
            // Leading and trailing spaces let the text sit between other attributes. For Number
            // the result is " pattern='[0-9]*' validationMessage='…' ", with the message taken
            // from C.R.
            return $" pattern='{validateRule.Pattern}' validationMessage='{validateRule.ValidationMessage}' ";
        }

        /// <summary>
        /// 通过手机号判断语言
        /// </summary>
        /// <param name="phone"></param>
        /// <returns>translation目录语言文件 zh-cn vi</returns>
        public static string GetLanguageByPhone(string phone)
        {
            // Prefixes are matched against the raw string in both 00 and + forms. For example,
            // "+84901234567" gives "vi" and "13800000000" falls through to "zh-cn". A null phone
            // throws.
            if (phone.StartsWith("00852") || phone.StartsWith("+852"))
            {
                return "zh-hk";
            }
            else if (phone.StartsWith("0084") || phone.StartsWith("+84"))
            {
                return "vi";
            }

            return "zh-cn";
        }

        /// <summary>
        /// 根据字符类型返回验证规则
        /// </summary>
        /// <param name="cType"></param>
        /// <returns></returns>
        public static ValidateRule GetValidateRule(CharacterType cType)
        {
            var pattern = string.Empty;
            var validationMessage = string.Empty;

            // Unlike those in GetValidateMessage, these patterns carry no ^ or $, and
            // BuidValidateAtt embeds them as they are.
            switch (cType)
            {
                case CharacterType.Simple:
                    pattern = "[a-zA-Z0-9]*";
                    validationMessage = "请输入字母和数字";
                    break;
                case CharacterType.Code128:
                    pattern = @"[a-zA-Z0-9\u2e80-\ufe4f\-\.\s\_\/\(\)\（\）\[\]\【\】]*";
                    validationMessage = "请输入字母数字短横线中文小数点括号";
                    break;
                case CharacterType.Code39:
                    pattern = @"[a-zA-Z0-9\-\.\s\_\+\%]*";
                    validationMessage = "请输入字母数字短横线小数点";
                    break;
                case CharacterType.Complex:
                    pattern = @"[^\,]*";
                    validationMessage = "不能输入逗号";
                    break;
                case CharacterType.Email:
                    pattern = @"([\w-]+(?:\.[\w-]+)*)@((?:[\w-]+\.)*\w[\w-]{0,66})\.([a-zA-Z]{2,6}(?:\.[a-zA-Z]{2})?)";
                    validationMessage = "邮箱格式错误";
                    break;
                case CharacterType.Mobile:
                    pattern = @"[0-9\-\+]*";
                    validationMessage = "手机号码格式错误";
                    break;
                case CharacterType.Period:
                    pattern = @"\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}|\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2},\d{1,2}:\d{2}-\d{1,2}:\d{2}";
                    validationMessage = "时间段格式错误";
                    break;
                case CharacterType.Number:
                    pattern = "[0-9]*";
                    validationMessage = "请输入数字";
                    break;
                case CharacterType.PostCode:
                    pattern = @"\d{6}";
                    validationMessage = "邮编错误";
                    break;
                // Any type without a case, including None, gets an empty pattern and an empty
                // message, and that empty message still goes through C.R below.
                default:
                    pattern = "";
                    validationMessage = "";
                    break;
            }
            validationMessage = C.R(validationMessage);

            var rule = new ValidateRule
            {
                Pattern = pattern,
                ValidationMessage = validationMessage,
                CharacterType = cType
            };

            return rule;
        }

        /// <summary>
        /// 获取  回显记录条数（WHERE 有几个）
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        public static int GetEchoNum(string src, string dest)
        {
            // Returns -1 when either string is null or empty, a result that cannot be confused
            // with a count of 0.
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dest))
            {
                return -1;
            }

            var str1 = src.ToLower();
            // Matching is case-insensitive and counts dest only when a space sits on each side of
            // it. A WHERE followed directly by "(" or sitting at the very start or end of src is
            // therefore not counted.
            var str2 = " " + dest.ToLower() + " ";

            var len1 = str1.Length;
            //剔除str2 得到的长度
            var len2 = str1.Replace(str2, "").Length;

            // Each removed occurrence shortens the text by str2.Length. For example, in "select a
            // from t where x=1 and y in (select y from u where z=2)" with dest "WHERE", str2 is "
            // where " (7 characters). Two occurrences are removed, the length drops by 14, and 14
            // / 7 = 2.
            return (len1 - len2) / str2.Length;
        }

        /// <summary>
        /// SQLServer处理SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static string ProcessSQL(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            // Adds a space so that GetEchoNum, which needs a space on both sides, counts this
            // WHERE.
            sql = sql.Replace("WHERE(", "WHERE (");

            var whereCount = GetEchoNum(sql, "WHERE");
            var fromCount = GetEchoNum(sql, "FROM");

            var lastWhereIndex = sql.LastIndexOf("WHERE");
            // The SQL is returned unchanged in three cases: there is no upper-case WHERE, the
            // WHERE and FROM counts match, or the first WHERE found case-insensitively is also the
            // last upper-case one, meaning there is only one WHERE.
            if (lastWhereIndex == -1 || (whereCount == fromCount && fromCount != -1)
                || sql.IndexOf("WHERE", StringComparison.OrdinalIgnoreCase) == lastWhereIndex)
            {
                return sql;
            }

            // Every upper-case WHERE from the last one onward becomes AND. For example, "SELECT *
            // FROM t WHERE a=1 WHERE b=2" has two WHEREs and one FROM, so it becomes "SELECT *
            // FROM t WHERE a=1 AND b=2".
            var strBefore = sql.Substring(0, lastWhereIndex);
            var strAfter = sql.Substring(lastWhereIndex);

            sql = strBefore + strAfter.Replace("WHERE", "AND");

            return sql;
        }


        /// <summary>
        /// 标记内容
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceWithStar(string content)
        {
            string replaceWithStar = "";

            // Null is treated as empty, so null, "" and any one-character input all become a
            // single "*".
            if (content == null)
                content = "";
            int length = content.Length;
            // The length band decides how many leading and trailing characters stay visible. The
            // lookarounds count only non-space characters, so whitespace changes what gets masked.
            // For example, "ab" becomes "*b", "abcd" becomes "a***", "abcdefg" becomes "a****fg",
            // and "abcdefghij" becomes "ab*****hij".
            if (length <= 1)
                replaceWithStar = "*";
            else if (length == 2)
                replaceWithStar = replaceAction(content, @"(?<=\S{0})\S(?=\S{1})");//不匹配前不匹配后一位           
            else if (length >= 3 && length <= 6)
                replaceWithStar = replaceAction(content, @"(?<=\S{1})\S(?=\S{0})");
            else if (length >= 7 && length <= 9)
                replaceWithStar = replaceAction(content, @"(?<=\S{1})\S(?=\S{2})");
            else if (length >= 10)
                replaceWithStar = replaceAction(content, @"(?<=\S{2})\S(?=\S{3})"); //不匹配前两位后三位        
            return replaceWithStar;
        }

        /// <summary>
        /// 正则替换
        /// </summary>
        /// <param name="content"></param>
        /// <param name="regular">正则表达式</param>
        /// <returns></returns>
        private static string replaceAction(string content, string regular)
        {
            // Each match is replaced by one "*", so the output keeps the input's length.
            return Regex.Replace(content, regular, "*");
        }


        public static string ReplaceSpecialCharacter(string content)
        {
            if (!String.IsNullOrEmpty(content))
            {
                // Every listed ASCII or full-width mark is removed rather than replaced. Letters,
                // digits, spaces and unlisted marks such as - _ + | and " remain, and null or
                // empty input is returned unchanged.
                string pattern = @"%|\`|\~|\!|\@|\#|\$|\^|\&|\*|\(|\)|\=|\{|\}|\:|\;|\,|\\|\[|\]|\.|\<|\>|\/|\?|【|】|‘|；|：|”|“|'|。|，|、|？";
                content = Regex.Replace(content, pattern, string.Empty, RegexOptions.IgnoreCase);
            }
            return content;
        }

        /// <summary>
        /// 过滤 Emoji 表情
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string FilterEmoji(string str)
        {
            // Each UTF-16 char is tested on its own, so a surrogate pair is checked one half at a
            // time. Any char whose lone UTF-32 encoding starts with the two byte values below is
            // removed from str. An exception, including the one a null str raises, returns the
            // original input.
            var oldStr = str;
            try
            {
                string tempStr = str;
                // The loop walks tempStr, which never changes, while removals happen on str, so
                // the index stays valid as str shrinks.
                for (int i = 0; i < tempStr.Length; i++)
                {
                    char t = tempStr[i];
                    byte[] bytes = Encoding.UTF32.GetBytes(t.ToString());
                    if (bytes[0] == 253 && bytes[1] == 255)
                    {
                        str = str.Replace(t.ToString(), "");
                    }
                }
            }
            catch (Exception)
            {
                str = oldStr;
            }
            return str;
        }

        /// <summary>
        /// 去掉sql注入
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceSQLInject(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // The three removals run in order, each on the previous result and
                // case-insensitively. For example, "a' -- b" becomes "a  b", and "x exec sp_who"
                // becomes "x".
                var sqlRegEx = @"(\%27)|(\')|(\-\-)";
                var keyWordRegEx = @"((\%27)|(\'))\s*((\%6F)|o|(\%4F))((\%72)|r|(\%52))";
                var execSpRegEx = @"\s+exec(\s|\+)+(s|x)p\w+";

                content = Regex.Replace(content, sqlRegEx, string.Empty, RegexOptions.IgnoreCase);
                content = Regex.Replace(content, keyWordRegEx, string.Empty, RegexOptions.IgnoreCase);
                content = Regex.Replace(content, execSpRegEx, string.Empty, RegexOptions.IgnoreCase);
            }
            return content;
        }

        /// <summary>
        /// 去掉XSS攻击用的符号
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ReplaceXSSInject(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Characters such as < and & are escaped rather than removed, so "<b>" comes back
                // as "&lt;b&gt;".
                content = HttpUtility.HtmlEncode(content);
            }
            return content;
        }

        /// <summary>
        /// 判断是否为正确的sql对象名 (表名， 字段名)
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        public static bool IsSqlObjectName(string objectName)
        {
            // Only surrounding double quotes are stripped, so "\"user_id\"" passes while
            // "dbo.users" and "" fail. \w also accepts non-ASCII letters. A null name throws.
            objectName = objectName.Trim('"');

            var isMatch = Regex.IsMatch(objectName, "^[\\w]+$");
            return isMatch;
        }
    }
}
