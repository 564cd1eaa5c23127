namespace Garvovex.Printing
{
    /// <summary>
    /// What a template node turns an empty content answer (the selections matched nothing) into.
    /// </summary>
    public enum ContentNodeEmptyStrategy
    {
        Unspecified = 0,
        Keep,
        Skip,
        EmptyNode,
        NullNode,
        InsertMessage,
        FailChildBranch,
        FailReport
    }
}
