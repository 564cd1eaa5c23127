namespace Engine.Navigator.IxroRa.QV11
{
	internal abstract partial class IxroRaSheetObject
	{
		/// <summary>
		/// A sheet object whose data can be read as a table.
		/// </summary>
		public interface ITable
		{
		}

		/// <summary>
		/// A sheet object whose single cells can be read.
		/// </summary>
		public interface ICells
		{
		}

		/// <summary>
		/// A sheet object that a report exports as a table (csv, skv, tab).
		/// </summary>
		public interface ITableSomethingObject
		{
		}

		/// <summary>
		/// A sheet object that a report does not print.
		/// </summary>
		public interface INotPrintableSomethingObject
		{
		}
	}
}
