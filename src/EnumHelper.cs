using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class EnumHelper
{
    /// <summary>
    /// The member's [Description] text, or null where it has none.
    /// </summary>
    public static string GetDescription(Enum value, params object[] args)
    {
        FieldInfo field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description;
    }
}
