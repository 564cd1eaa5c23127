namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions
    {
        protected partial class DualJsonConverter
        {
            /// <summary>
            /// Implemented by every Dual; the converter resolves the types that declare it and
            /// AsJsonString writes its Value as a JSON string.
            /// </summary>
            public interface IJsonDual
            {
                string Value { get; }
            }
        }
    }
}
