using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public sealed class ExpiringPair<T0, T1> : IExpiringPair<T0, T1>, IExpiring
{
    private TimeSpan lifetime;

    private T0 firstValue;

    private DateTime createdAt;

    private T1 secondValue;

    /// <summary>
    /// The second value starts as default(T1): null for reference types, zero for numbers.
    /// </summary>
    public ExpiringPair(T0 name) : this(name, default(T1))
    {
    }

    /// <summary>
    /// createdAt uses local time, and the lifetime starts at 60 s unless changed later.
    /// </summary>
    public ExpiringPair(T0 name, T1 data)
    {
        SetCreatedAt(DateTime.Now);
        SetLifetime(TimeSpan.FromSeconds(60.0));
        SetFirstValue(name);
        SetSecondValue(data);
    }

    public TimeSpan GetLifetime()
    {
        return lifetime;
    }

    public void SetLifetime(TimeSpan value)
    {
        lifetime = value;
    }

    public T0 FirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(T0 value)
    {
        firstValue = value;
    }

    public DateTime GetCreatedAt()
    {
        return createdAt;
    }

    public void SetCreatedAt(DateTime value)
    {
        createdAt = value;
    }

    public T1 SecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(T1 value)
    {
        secondValue = value;
    }
}
