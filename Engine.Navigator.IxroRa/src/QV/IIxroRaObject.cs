namespace Engine.Navigator.IxroRa.QV
{
    /// <summary>
    /// A IxroRa object of an opened document (sheet, sheet object, column ...); the version
    /// adapters implement it.
    /// </summary>
    public interface IIxroRaObject
    {
    }

    /// <summary>
    /// A sheet.
    /// </summary>
    public interface IIxroRaSheet : IIxroRaObject
    {
    }

    /// <summary>
    /// An object placed on a sheet.
    /// </summary>
    public interface IIxroRaSheetObject : IIxroRaObject
    {
        string Id { get; }
    }

    /// <summary>
    /// A sheet object that holds other sheet objects.
    /// </summary>
    public interface IIxroRaContainer : IIxroRaSheetObject
    {
    }

    /// <summary>
    /// A column (dimension or expression) of a sheet object.
    /// </summary>
    public interface IIxroRaColumn : IIxroRaObject
    {
    }

    /// <summary>
    /// A value of a field.
    /// </summary>
    public interface IIxroRaFieldValue
    {
    }
}
