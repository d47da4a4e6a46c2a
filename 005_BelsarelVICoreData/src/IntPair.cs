/// <summary>
/// Holds two ints, First and Second, as a plain mutable value-type pair.
/// </summary>
internal struct IntPair
{
    public int First;
    public int Second;
}
