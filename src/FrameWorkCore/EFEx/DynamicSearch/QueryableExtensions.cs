/*
 * Turns a QueryModel into one expression-tree predicate for IQueryable.Where that EF can translate
 * to SQL. Where groups the usable conditions. BuildCondition resolves each Field to a member
 * access and builds its comparison. ChangeType converts the incoming value, which may be a JSON
 * token, to the member's type, and Value wraps constants so they become query parameters.
 * Conversion failures throw out of Where rather than skipping the condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Filters by the query model: conditions sharing an OrGroup are ORed, everything else is
        /// ANDed. A condition whose Value is null or "" is skipped. A Field may be a property path
        /// ("Order.No"); prefix is put in front of every Field.
        /// </summary>
        public static IQueryable<T> Where<T>(this IQueryable<T> source, QueryModel queryModel, string prefix = "")
        {
            // Null items and items without a Field are dropped along with empty values, so a model
            // that is all blanks returns source untouched.
            var items = queryModel?.Items?.Where(i => i != null && !string.IsNullOrEmpty(i.Field) && !IsEmpty(i.Value)).ToList();
            if (items == null || items.Count == 0)
            {
                return source;
            }
            var x = Expression.Parameter(typeof(T), "x");
            Expression body = null;
            // An item with no OrGroup is keyed by itself and so forms a group of one; A and B in
            // group "g" plus C with none give (A || B) && C.
            foreach (var group in items.GroupBy(i => string.IsNullOrEmpty(i.OrGroup) ? (object)i : i.OrGroup))
            {
                Expression any = null;
                foreach (var item in group)
                {
                    // A null prefix counts as "".
                    var condition = BuildCondition(x, item, prefix ?? "");
                    any = any == null ? condition : Expression.OrElse(any, condition);
                }
                body = body == null ? any : Expression.AndAlso(body, any);
            }
            return Queryable.Where(source, Expression.Lambda<Func<T, bool>>(body, x));
        }

        private static bool IsEmpty(object value) => value == null || (value is string s && s.Length == 0) || (value is JValue j && (j.Value == null || "".Equals(j.Value)));

        private static Expression BuildCondition(ParameterExpression x, ConditionItem item, string prefix)
        {
            Expression member = x;
            // Each dotted step adds one member access, so "Order.No" becomes x.Order.No; an
            // unknown name throws ArgumentException.
            foreach (var name in (prefix + item.Field).Split('.'))
            {
                member = Expression.PropertyOrField(member, name);
            }
            var type = member.Type;
            // Values are converted to baseType, while constants and lists keep the member's own,
            // possibly nullable, type so the comparisons type-check.
            var baseType = TypeUtil.GetUnNullableType(type);
            switch (item.Method)
            {
                case QueryMethod.StdIn:
                case QueryMethod.StdNotIn:
                    // A string is tested first because a string is itself an IEnumerable of chars;
                    // it splits on commas, and ChangeType trims each piece, so "1, 2" on an int
                    // member gives [1, 2]. Other collections are used as they are, and a single
                    // value becomes a one-item list.
                    IEnumerable values = item.Value is string text ? text.Split(',') : item.Value as IEnumerable ?? new[] { item.Value };
                    // The list is typed as the member's type so Enumerable.Contains<T> applies to
                    // it directly, nullable members included.
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                    foreach (var v in values) list.Add(ChangeType(v, baseType));
                    Expression contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), new[] { type }, Expression.Constant(list), member);
                    return item.Method == QueryMethod.StdIn ? contains : Expression.Not(contains);
                case QueryMethod.Contains:
                case QueryMethod.NotLike:
                case QueryMethod.StartsWith:
                case QueryMethod.EndsWith:
                    // NotLike uses Contains and is negated below.
                    var method = item.Method == QueryMethod.StartsWith ? "StartsWith" : item.Method == QueryMethod.EndsWith ? "EndsWith" : "Contains";
                    // The argument is always a string, so these methods apply only to string
                    // members; on any other member Expression.Call throws.
                    var call = Expression.Call(member, typeof(string).GetMethod(method, new[] { typeof(string) }), Value(Convert.ToString(ChangeType(item.Value, typeof(string)), CultureInfo.InvariantCulture), typeof(string)));
                    var isNull = Expression.Equal(member, Expression.Constant(null, typeof(string)));
                    // The null test stops null columns from matching the positive forms and lets
                    // them match NotLike: with a filter of "x", "ab" and a null column both pass
                    // NotLike.
                    return item.Method == QueryMethod.NotLike ? Expression.OrElse(isNull, Expression.Not(call)) : Expression.AndAlso(Expression.Not(isNull), call);
            }
            Expression left = member;
            // Typed as the member's type so a nullable member is compared with a nullable
            // constant.
            Expression right = Value(ChangeType(item.Value, baseType), type);
            // Strings have no < or > operators, so ordering compares string.Compare(member, value)
            // with 0; GreaterThan "m" becomes Compare(x.Name, "m") > 0.
            if (baseType == typeof(string) && item.Method != QueryMethod.Equal && item.Method != QueryMethod.NotEqual)
            {
                left = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), new[] { typeof(string), typeof(string) }), member, right);
                right = Expression.Constant(0);
            }
            switch (item.Method)
            {
                case QueryMethod.Equal: return Expression.Equal(left, right);
                case QueryMethod.NotEqual: return Expression.NotEqual(left, right);
                case QueryMethod.LessThan: return Expression.LessThan(left, right);
                case QueryMethod.LessThanOrEqual: return Expression.LessThanOrEqual(left, right);
                case QueryMethod.GreaterThan: return Expression.GreaterThan(left, right);
                case QueryMethod.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(left, right);
                // Reached only by values outside the named enum members, since all the others
                // return above.
                default: throw new NotSupportedException("QueryMethod " + item.Method);
            }
        }

        /// <summary>
        /// The value is read from a field, so EF sends it as a parameter, not as SQL text.
        /// </summary>
        private static Expression Value(object value, Type type)
        {
            // StrongBox<T> holds the value in a field of the member's type, and the expression
            // reads that field rather than embedding a literal.
            var box = Activator.CreateInstance(typeof(StrongBox<>).MakeGenericType(type), value);
            return Expression.Field(Expression.Constant(box), "Value");
        }

        private static object ChangeType(object value, Type baseType)
        {
            // JSON tokens are unwrapped first, so JValue 5 and the number 5 convert the same way.
            if (value is JValue j) value = j.Value;
            // Nulls and values already of the target type pass through unconverted.
            if (value == null || baseType.IsInstanceOfType(value)) return value;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            // Enums parse by name ignoring case, or from number text, so "active" and "1" both
            // work.
            if (baseType.IsEnum) return Enum.Parse(baseType, text, true);
            if (baseType == typeof(Guid)) return Guid.Parse(text);
            if (baseType == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            // Other types go through invariant-culture text, so "1.5" parses as 1.5 whatever the
            // server culture.
            return Convert.ChangeType(text, baseType, CultureInfo.InvariantCulture);
        }
    }
}
