/*
 * Declares a read-only contract that pairs an ITemplateEntity-constrained entity with a tag name
 * and a unique tag name.
 */
namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
    using Interfaces;

    interface IBaseWordEntityObject<TEntityClass> where TEntityClass : ITemplateEntity
    {
        TEntityClass Entity { get; }                    //Entity DB objekto objektas

        string TagName { get; }

        string UniqueTagName { get; }
    }
}
