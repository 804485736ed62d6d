/*
 * Pairs two values with a creation time and a lifetime; nothing in this type compares the two, so
 * it never expires anything itself.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public sealed class ExpiringPair<TFirst, TSecond> : IExpiringPair<TFirst, TSecond>, IExpiring
{
    private TimeSpan lifetime;

    private TFirst firstValue;

    private DateTime createdAt;

    private TSecond secondValue;

    /// <summary>
    /// The second value starts as default(TSecond): null for reference types, zero for numbers.
    /// </summary>
    public ExpiringPair(TFirst name) : this(name, default(TSecond))
    {
    }

    public ExpiringPair(TFirst name, TSecond data)
    {
        // createdAt is local time from DateTime.Now, so compare it with local time; the lifetime
        // starts at 60 seconds until SetLifetime replaces it.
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

    public TFirst FirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(TFirst value)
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

    public TSecond SecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(TSecond value)
    {
        secondValue = value;
    }
}
