using System;
using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// An interface to a IxroRa column.
    /// </summary>
    internal interface IIxroRaColumn<out TProperties> : IIxroRaColumn, IIxroRaObject<TProperties>
        where TProperties : IxroRaColumn.IColumnProperties<TProperties>
    {
        /// <summary>
        /// Completely changes the properties of an object in one go. Automatically prepares (plans) the change of only those properties that were modified in <paramref name="code"/>.
        /// The performance is always optimal (it does one Layout conversion and one Layout assignment at maximum).
        /// </summary>
        /// <param name="code">The code that receives the object's properties and then modifies them.</param>
        new void ModifyProperties(Action<TProperties> code);

        /// <summary>
        /// Completely changes the properties of an object in one go. Automatically prepares (plans) the change of only those properties that were modified in <paramref name="code"/>.
        /// The performance is always optimal (it does one Layout conversion and one Layout assignment at maximum).
        /// </summary>
        /// <typeparam name="TResult">The type of custom data that is returned by <paramref name="code"/> and then delivered as output of this function.</typeparam>
        /// <param name="code">The code that receives the object's properties and then modifies them.</param>
        /// <returns>The value that the <paramref name="code"/> returned of type <typeparamref name="TResult"/>.</returns>
        new TResult ModifyProperties<TResult>(Func<TProperties, TResult> code);
    }
}
