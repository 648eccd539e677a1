/// <summary>
/// A seedable random generator that gives the same draws for the same seed everywhere (the daily challenge
/// stage is drawn from the date).
/// </summary>
public class MyRandom
{
    ulong m_state;

    public MyRandom(int seed)
    {
        m_state = (ulong)(uint)seed;
        NextBits();
    }

    /// <summary>A number in [0, 2^31).</summary>
    int NextBits()
    {
        m_state = m_state * 6364136223846793005UL + 1442695040888963407UL;
        return (int)(m_state >> 33);
    }

    /// <summary>A number in [0, max).</summary>
    public int Next(int max)
    {
        return Next(0, max);
    }

    /// <summary>A number in [min, max); min when max &lt;= min.</summary>
    public int Next(int min, int max)
    {
        if (max <= min)
            return min;
        return min + (int)(NextDouble() * (max - min));
    }

    public double NextDouble()
    {
        return NextBits() / 2147483648.0;
    }
}
