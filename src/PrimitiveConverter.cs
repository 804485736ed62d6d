/*
 * Converts between strings and values of primitive types or the registry's string type, handing
 * parsing to ValueParser.TryParse and formatting with the value's own ToString.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public sealed class PrimitiveConverter : ConverterBase<string> {
    public int Depth { get; set; }

    public PrimitiveConverter() { }

    /// <summary>
    /// Only primitive types and TypeRegistry.StringType are handled; anything else returns false with
    /// value null.
    /// </summary>
    public bool TryConvertFrom(string str, Type type, out object value) {
        if (type.IsPrimitive || type == TypeRegistry.StringType) {
            return ValueParser.TryParse(str, type, out value, null);
        }
        value = null;
        return false;
    }

    /// <summary>
    /// A null value, or one of any other type, yields false with str set to null.
    /// </summary>
    public bool TryConvertTo(object value, out string str) {
        if (value != null) {
            var type = value.GetType();
            if (type.IsPrimitive || type == TypeRegistry.StringType) {
                str = value.ToString();
                return true;
            }
        }
        str = null;
        return false;
    }
}
