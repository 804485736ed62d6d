using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;
using System.Xml.Serialization;

/// <summary>
/// The four formats of BinaryBufferStream.WriteObject and ReadObject.
/// </summary>
[ComVisible(true)]
public static class ObjectSerializer
{
    public static byte[] SerializeBinary(object value)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, value);
            return stream.ToArray();
        }
    }

    public static T DeserializeBinary<T>(byte[] buffer, int offset, int length)
    {
        using (MemoryStream stream = new MemoryStream(buffer, offset, length))
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }
    }

    /// <summary>
    /// UTF-8 bytes from an XmlSerializer of the value's own type.
    /// </summary>
    public static byte[] SerializeXml(object value)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new XmlSerializer(value.GetType()).Serialize(stream, value);
            return stream.ToArray();
        }
    }

    public static T DeserializeXml<T>(byte[] buffer, int offset, int length)
    {
        using (MemoryStream stream = new MemoryStream(buffer, offset, length))
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    public static string ToJson(object value)
    {
        return JsonSerializer.Serialize(value, value.GetType());
    }

    public static T FromJson<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json);
    }

    /// <summary>
    /// The value is an IPackage and writes its own fields.
    /// </summary>
    public static byte[] SerializeCustom(object value)
    {
        using (BinaryBufferStream stream = new BinaryBufferStream())
        {
            ((IPackage)value).WriteTo(stream);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Creates T, an IPackage, and lets it read its fields from a copy of the given bytes.
    /// </summary>
    public static T DeserializeCustom<T>(byte[] buffer, int offset, int length)
    {
        T package = Activator.CreateInstance<T>();
        ((IPackage)package).ReadFrom(new BinaryBufferStream(buffer.AsSpan(offset, length).ToArray()));
        return package;
    }
}
