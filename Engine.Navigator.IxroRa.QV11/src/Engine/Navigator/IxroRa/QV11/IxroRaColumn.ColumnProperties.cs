namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using Garvovex.IxroRa11;

    internal abstract partial class IxroRaColumn {
        /// <summary>
        /// Number format of a column, apart from the concrete properties type: several changes
        /// can be made in one read-modify-write cycle.
        /// </summary>
        public interface IColumnProperties {
            IxroraFormatType FormatType { get; set; }
            string Format { get; set; }
            string DecimalSeparator { get; set; }
            string ThousandSeparator { get; set; }

            void MultipleChange(Action<IColumnProperties> code);
            T MultipleChange<T>(Func<IColumnProperties, T> code);
        }
    }
}
