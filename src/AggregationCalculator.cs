/*
 * Sums a numeric property, chosen by name at run time, over an IQueryable. InvokeSum builds an e
 * => e.Property lambda with CreateSelector, then asks GetSumMethod for the Queryable.Sum overload
 * whose selector returns exactly that property's type. It closes that overload over the entity
 * type and invokes it, so the provider translates it like a hand-written Sum.
 */
using System;
using System.Linq;
using System.Reflection;

public static class AggregationCalculator
{
    public static object InvokeSum<T>(this IQueryable<T> query, string propertyName)
    {
        var selector = CreateSelector(typeof(T), propertyName);
        var propertyType = typeof(T).GetProperty(propertyName).PropertyType;
        var sumMethod = GetSumMethod(typeof(T), propertyType);

        if (sumMethod == null)
        {
            throw new InvalidOperationException("No suitable Sum method found.");
        }

        // Sum is static, hence the null target; the typed total comes back boxed as object.
        return sumMethod.Invoke(null, new object[] { query, selector });
    }

    public static System.Linq.Expressions.LambdaExpression CreateSelector(Type entityType, string propertyName)
    {
        var parameter = System.Linq.Expressions.Expression.Parameter(entityType, "e");
        var property = System.Linq.Expressions.Expression.Property(parameter, propertyName);


        var selector = System.Linq.Expressions.Expression.Lambda(
                typeof(Func<,>).MakeGenericType(entityType, property.Type),
                property,
                parameter
            );

        return selector;
    }

    public static MethodInfo GetSumMethod(Type entityType, Type propertyType)
    {
        var sumMethods = typeof(Queryable)
            .GetMethods()
            .Where(m => m.Name == "Sum" && m.IsGenericMethodDefinition);

        foreach (var method in sumMethods)
        {
            var parameters = method.GetParameters();
            // Keeps only the selector overloads and compares their result type exactly. An int
            // property matches the int overload and an int? property matches the int? one. A
            // string property matches none, so null is returned and InvokeSum throws.
            if (parameters.Length == 2 && parameters[1].ParameterType.GetGenericArguments().Length == 1)
            {
                var selectorType = parameters[1].ParameterType.GetGenericArguments()[0];
                if (selectorType.GetGenericArguments()[1] == propertyType)
                {
                    return method.MakeGenericMethod(entityType);
                }
            }
        }

        return null;
    }
}
