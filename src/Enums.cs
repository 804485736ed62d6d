using System.ComponentModel;

public enum EndianType
{
    Little,
    Big
}

public enum SerializationFormat
{
    Binary,
    Xml,
    Json,
    Custom
}

public enum SerializableMode
{
    Custom
}

/// <summary>
/// Each description is the header's name as MessageBase stores it: lowercase.
/// </summary>
public enum HttpHeader
{
    [Description("content-length")]
    ContentLength,

    [Description("content-type")]
    ContentType
}
