/*
 * A fixed number of bit flags. Bit 0 is the lowest bit of the first word. A value written with
 * SetFlagValue over several bits keeps its lowest bit at the start index, so a two-bit field at
 * index 4 set to 2 reads back as 2 from GetFlagValue(4, 2). Indexes outside the count read as
 * false and are not written.
 */
public class Flag
{
    private uint[] _bits;
    private int _count;

    public Flag(int count)
    {
        _count = count < 0 ? 0 : count;
        _bits = new uint[(_count + 31) / 32];
    }

    public bool GetFlag(int idx)
    {
        if (idx < 0 || idx >= _count)
        {
            return false;
        }
        return (_bits[idx >> 5] & (1u << (idx & 31))) != 0;
    }

    public int GetFlagValue(int start, int count)
    {
        int value = 0;
        for (int i = 0; i < count; i++)
        {
            if (i < 31 && GetFlag(start + i))
            {
                value |= 1 << i;
            }
        }
        return value;
    }

    public void SetFlagValue(uint value, int start, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int idx = start + i;
            if (idx < 0 || idx >= _count)
            {
                continue;
            }
            if (i < 32 && ((value >> i) & 1u) != 0)
            {
                _bits[idx >> 5] |= 1u << (idx & 31);
            }
            else
            {
                _bits[idx >> 5] &= ~(1u << (idx & 31));
            }
        }
    }
}
