namespace Garvovex
{
    /// <summary>
    /// A property read from the host: TValue is what is read (for example the ids of objects),
    /// TResolved the objects it stands for.
    /// </summary>
    internal interface IReadProperty<out TValue, out TResolved>
    {
    }

    /// <summary>
    /// A property of the host that can be read and written.
    /// </summary>
    internal interface IReadWriteProperty<TValue>
    {
    }
}
