using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Finds the property named in a lambda such as <c>x => x.col</c>, so save keys can be mapped to property
    /// names without writing the names as strings.
    /// </summary>
    public static class PropertyHelper<T>
    {
        public static PropertyInfo GetProperty<TValue>(Expression<Func<T, TValue>> selector)
        {
            return (PropertyInfo)((MemberExpression)selector.Body).Member;
        }
    }
}
