/*
 * Expands templated argument strings by evaluating embedded calls such as md5(...), base64(...),
 * now(...) and @exp(...), plus @foreach blocks. GetArgs strips line breaks and tabs, expands
 * @foreach blocks, then repeatedly extracts the outermost @exp(...) and reduces it with GetWord.
 * GetWord computes innermost calls first and swaps each for a "@con"+GUID placeholder kept in the
 * shared variable dictionary; placeholders are finally replaced by their values. Each call's text
 * becomes an IQtExpression chosen by its name prefix, while @foreach blocks become linked
 * ForeachQtExpression objects of which only the roots are computed into the text.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class ExpressionParser
    {
        /// <summary>
        /// Call names recognised in expression text; a call is written as the name immediately
        /// followed by "(".
        /// </summary>
        public const string expr = "exp";
        public const string md5 = "md5";
        public const string d_md5 = "d_md5";
        public const string aes = "aes";
        public const string d_aes = "d_aes";
        public const string sha = "sha";
        public const string d_sha = "d_sha";
        public const string base64 = "base64";
        public const string d_base64 = "d_base64";
        public const string des = "des";
        public const string d_des = "d_des";
        public const string thr3des = "3des";
        public const string d_3des = "d_3des";
        public const string url_encode = "urlencode";
        public const string md5_base64 = "md5base64";
        public const string exp_foreach = "@foreach";
        public const string qt_time = "now";
        public const string con = "@con";
        public const string EXP = "@exp";

        /// <summary>
        /// exps drives both the prefix lookup in getExpression and the character class built in
        /// GetWord.
        /// </summary>
        static string[] exps = new string[] { expr, EXP, md5_base64, url_encode, qt_time, md5, d_md5, aes, d_aes, sha, d_sha, base64, d_base64, des, d_des, thr3des, d_3des, exp_foreach };
        private static string pattern = @"@foreach\s{0,}\(.*?\)\s{0,}@{(?![\S\s]*?@foreach)[\S\s]*?@}";
        /// <summary>
        /// Picks the first name in exps that the lower-cased expression starts with, followed by
        /// "(", and builds the matching IQtExpression. Names prefixed d_ pass false as the first
        /// argument and the others pass true. A name with no case here, or no matching prefix,
        /// gives null.
        /// </summary>
        private static IQtExpression getExpression(string expression, RequestContext currentRequest, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            string tryGetKey = null;
            foreach (var e in exps)
            {
                if (expression.ToLower().StartsWith(e + "("))
                {
                    tryGetKey = e;
                    break;
                }
            }

            IQtExpression expObj = null;
            switch (tryGetKey)
            {
                case EXP:
                    expObj = new ExpressionQtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case md5:
                    expObj = new MD5QtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case d_md5:
                    expObj = new MD5QtExpression(false, currentRequest, expression, requests, varDic);
                    break;
                case aes:
                    expObj = new AESQtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case d_aes:
                    expObj = new AESQtExpression(false, currentRequest, expression, requests, varDic);
                    break;
                case sha:
                    expObj = new SHAQtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case d_sha:
                    expObj = new SHAQtExpression(false, currentRequest, expression, requests, varDic);
                    break;
                case base64:
                    expObj = new Base64QtExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case d_base64:
                    expObj = new Base64QtExpression(false, currentRequest, expression, requests, varDic);
                    break;
                case qt_time:
                    expObj = new TimeExpression(true, currentRequest, expression, requests, varDic);
                    break;
                case url_encode:
                    expObj = new UrlEncode(true, currentRequest, expression, requests, varDic);
                    break;
                case md5_base64:
                    expObj = new MD5Base64QtExpression(true, currentRequest, expression, requests, varDic);
                    break;
            }
            return expObj;
        }

        public static string GetExpValue(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            string exp = getExpressionSentence(args);
            if (string.IsNullOrEmpty(exp)) return args;
            string word = GetWord(exp, currRequest, requests, ref varConst);
            // Nothing left that GetWord can reduce: stop here instead of recursing on the same text.
            if (word == exp) return args;
            args = args.Replace(exp, word);
            LogEx.LogInfo($"本次表达式替换结果:{args}");
            return GetExpValue(args, currRequest, requests, ref varConst);
        }

        public static string GetArgs(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            if (string.IsNullOrEmpty(args)) return "";
            args = args.Replace("\r", "")
                .Replace("\n", "")
                .Replace("\t", "")
                .Replace("\x000B", "");
            args = foreachExp(args, currRequest, requests, ref varConst);
            args = GetExpValue(args, currRequest, requests, ref varConst);
            foreach (var kv in varConst)
            {
                args = args.Replace(kv.Key, kv.Value.ToString());
            }
            return args;
        }

        /// <summary>
        /// 读取表达式整体
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static string getExpressionSentence(string expression)
        {
            // Returns null unless the text contains @exp and both bracket characters.
            if (!expression.Contains(EXP) || !expression.Contains("(") || !expression.Contains(")"))
            {
                return null;
            }
            // The stack holds '(' positions and @exp start positions, with each @exp entry
            // directly under the '(' of its argument list. E.g. in "x=@exp(md5(a))" the ')' at
            // index 12 closes md5's bracket, and the ')' at 13 uncovers @exp at 2, so
            // "@exp(md5(a))" is returned.
            Stack<ComboxClass<int, string>> exprSingleStack = new Stack<ComboxClass<int, string>>();//单个表达式栈
            for (int i = 0; i < expression.Length; i++)
            {
                switch (expression[i])
                {
                    case '(':
                        exprSingleStack.Push(new ComboxClass<int, string>
                        {
                            v1 = i,
                            v2 = expression[i].ToString()
                        });
                        break;
                    case ')':
                        {
                            // Each ')' drops its '('; if the entry below is @exp, that call is
                            // closed. Only when the stack is then empty is the outermost @exp
                            // returned, from '@' through ')'.
                            // Brackets outside any @exp (e.g. "(x)") leave nothing to peek at.
                            exprSingleStack.TryPop(out _);
                            if (!exprSingleStack.TryPeek(out var pop_2) || pop_2.v2 != EXP) break;
                            exprSingleStack.Pop();
                            if (exprSingleStack.Count < 1)
                                return expression.Substring(pop_2.v1, i - pop_2.v1 + 1);
                            break;
                        }
                    default:
                        // An @exp marker counts only when at least one character follows it.
                        if (expression[i] == '@' && i + EXP.Length < expression.Length)
                        {
                            if (expression.Substring(i, EXP.Length) == EXP)
                            {
                                exprSingleStack.Push(new ComboxClass<int, string>
                                {
                                    v1 = i,
                                    v2 = EXP
                                });
                            }
                        }

                        break;
                }
            }


            return null;
        }

        private static string getForeachExp(string exp)
        {
            if (!exp.Contains(exp_foreach) || (!exp.Contains(@"@{") && !exp.Contains(@"@}")))
            {
                return null;
            }
            Stack<ComboxClass<int, string>> exprSingleStack = new Stack<ComboxClass<int, string>>();
            for (int index = 0; index < exp.Length; index++)
            {
                if (exp[index] == '@' && index + 1 < exp.Length)
                {
                    switch (exp[index + 1])
                    {
                        case '{':
                            exprSingleStack.Push(new ComboxClass<int, string>
                            {
                                v1 = index,
                                v2 = exp[index] + exp[index + 1].ToString(),
                            });
                            break;
                        case '}':
                            ComboxClass<int, string> next = null;
                            while (true)
                            {
                                // next ends as the @{ entry just above the @foreach, i.e. the
                                // opener of its body. Closings of nested blocks are popped and
                                // discarded while an outer block is still open.
                                ComboxClass<int, string> curr = exprSingleStack.Pop();
                                if (curr.v2 == exp_foreach)
                                {
                                    if (exprSingleStack.Count >= 1)
                                        break;
                                    // The body lies between the two characters of @{ and the @ of
                                    // the closing @}.
                                    string args = exp.Substring(next.v1 + 2, index - next.v1 - 2);
                                    if (args.Contains(exp_foreach))
                                    {
                                        return getForeachExp(args);
                                    }
                                    // The +2 takes in both characters of the closing @}.
                                    return exp.Substring(curr.v1, index - curr.v1 + 2);
                                }
                                next = curr;
                            }
                            break;
                        case 'f':
                            // Only "@f" positions are checked, as possible starts of @foreach.
                            if (index + exp_foreach.Length - 1 < exp.Length)
                            {
                                string target = exp.Substring(index, exp_foreach.Length);
                                if (target == exp_foreach)
                                {
                                    exprSingleStack.Push(new ComboxClass<int, string>
                                    {
                                        v1 = index,
                                        v2 = target,
                                    });
                                }
                            }
                            break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 取表达式()里面的文本
        /// </summary>
        /// <param name="expstr"></param>
        /// <returns></returns>
        public static string getBracketsInnerText(string expstr)
        {
            if (string.IsNullOrEmpty(expstr))
            {
                return null;
            }
            Stack<ComboxClass<string, int>> exprSingleStack = new Stack<ComboxClass<string, int>>();
            for (int i = 0; i < expstr.Length; i++)
            {
                switch (expstr[i])
                {
                    case '(':
                        exprSingleStack.Push(new ComboxClass<string, int>
                        {
                            v1 = expstr[i].ToString(),
                            v2 = i
                        });
                        break;
                    case ')':
                        {
                            var pop = exprSingleStack.Pop();
                            if (exprSingleStack.Count < 1)
                            {
                                return expstr.Substring(pop.v2 + 1, i - pop.v2 - 1);
                            }
                            break;
                        }
                }
            }
            return null;
        }

        private static string foreachExp(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst)
        {
            Dictionary<string, ForeachQtExpression> qtDic = new Dictionary<string, ForeachQtExpression>();
            args = getForeachDic(args, currRequest, requests, ref varConst, ref qtDic);
            Dictionary<string, ForeachQtExpression> foreachRootsDic = new Dictionary<string, ForeachQtExpression>();
            foreach (var kv in qtDic)
            {
                ForeachQtExpression parent = null;
                if (kv.Value.ParentForeach == null)
                {
                    parent = kv.Value;//最外层表达式
                }
                else
                {
                    parent = getParentForeach(kv.Value);
                }
                if (!foreachRootsDic.ContainsKey(parent.Id))
                    foreachRootsDic.Add(parent.Id, parent);
            }
            foreach (var kv in foreachRootsDic)
            {
                kv.Value.Each();
                var res = kv.Value.Compute();
                args = args.Replace(kv.Key, res);

            }
            return args;
        }

        private static string getForeachDic(string args, RequestContext currRequest, RequestCollenction requests, ref Dictionary<string, object> varConst, ref Dictionary<string, ForeachQtExpression> qtDic)
        {
            string exp = getForeachExp(args);
            if (string.IsNullOrEmpty(exp))
            {
                return args;
            }
            string id = con + Guid.NewGuid().ToString("N");
            ForeachQtExpression qt = new ForeachQtExpression(currRequest, exp, requests, varConst, qtDic, id);
            qtDic.Add(id, qt);
            args = args.Replace(exp, id);
            return getForeachDic(args, currRequest, requests, ref varConst, ref qtDic);
        }


        /// <summary>
        /// Follows ParentForeach links up to the block that has none.
        /// </summary>
        private static ForeachQtExpression getParentForeach(ForeachQtExpression current)
        {
            if (current.ParentForeach != null)
            {
                current = current.ParentForeach;
                return getParentForeach(current);
            }
            return current;
        }

        /// <summary>
        /// 解耦
        /// </summary>
        /// <param name="s"></param>
        /// <param name="currentRequest"></param>
        /// <param name="requests"></param>
        /// <returns></returns>
        public static string GetWord(string s, RequestContext currentRequest, RequestCollenction requests, ref Dictionary<string, object> dic)
        {
            string str = s;
            // Matches calls whose argument list has no brackets, so nested calls reduce innermost
            // first. For "@exp(md5(abc))" one pass computes "md5(abc)" and leaves "@exp(@con…)",
            // the next pass computes that, and a pass with no match replaces every placeholder
            // with its value from dic. Arguments may contain only word characters and , + [ ] . -
            // @ = /.
            MatchCollection m = Regex.Matches(str, @"[^\( ^\+ ^,][" + string.Join(" ", exps) + @"]*?\([\w\d,\+\[\]\.\-\@=/]*?\)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (m.Count < 1)
            {
                if (dic != null && dic.Count > 0)
                {
                    foreach (var kv in dic)
                    {
                        str = str.Replace(kv.Key, kv.Value.ToString());
                    }
                }
                return str;
            }
            foreach (Match ma in m)
            {
                // Each match gets a fresh placeholder id; its computed value is stored in dic and
                // the id replaces every occurrence of the matched text.
                string id = con + Guid.NewGuid().ToString("N");
                string value = GetStringExp(ma.Value, currentRequest, requests, dic);
                if (dic.ContainsKey(id))
                {
                    dic[id] = value;
                }
                else
                {
                    dic.Add(id, value);
                }
                str = str.Replace(ma.Value, id);
            }
            // Recurses until no call pattern is left.
            str = GetWord(str, currentRequest, requests, ref dic);
            return str;
        }


        private static string GetStringExp(string expression, RequestContext currentRequest, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            var exp = getExpression(expression, currentRequest, requests, varDic);
            // A null computed value becomes an empty string.
            return exp.compute() ?? "";
        }
    }
}
