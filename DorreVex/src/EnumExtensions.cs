using System;
using System.ComponentModel;
using System.Reflection;

namespace DorreVex
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's <see cref="DescriptionAttribute"/>, else its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var description = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }
    }
}
