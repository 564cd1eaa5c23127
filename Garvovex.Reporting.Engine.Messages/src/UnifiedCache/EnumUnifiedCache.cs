/*
 * Declares enumerations for selectable entity kinds, string value correction, value-list kinds and
 * value data types.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
	/// <summary>
	/// Each member is a distinct power of two, so no two values share a bit.
	/// </summary>
	public enum SelectableEntityType
	{
		CustomLevel = 4,
		BookMark = 8,
		Field = 16,
		Image = 64,
		Level = 128,
		Table = 512,
		Title = 1024,
		Variable = 2048,
		ApplicationFilter = 4096
	}

	public enum StringValueCorrection
	{
		None,
		Trim
	}


	public enum ValueListType
	{
		ValueList = 1,
		SuggestionList = 2
	}

	public enum ValueType
	{
		Text = 0,
		Numeric = 1,
		DateTime = 2
	}

}
