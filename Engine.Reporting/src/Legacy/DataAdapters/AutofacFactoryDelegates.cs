/*
 * Delegate types for building data apps and specialized data services, each called with its
 * arguments while the container supplies any other dependencies.
 */
namespace Engine.Reporting.Legacy.DataAdapters
{
    #region Usings

    using global::Engine.Reporting.Support;
    using JaldaRex.Reporting.Interfaces;
    using Garvovex.Reporting.Reports.Tree.Content;

    #endregion

    // Needed by autofac (will autowire these into constructors)
    // Delegates are auto generated from Autofac

    internal delegate IDataApps IDataAppsFactory(OfficeReportNode officeReportNode, ComposingContext composingContext);

    /// <summary>
    /// Builds from a sequence of content nodes instead of one report node.
    /// </summary>
    internal delegate IDataApp IDataAppFactory(System.Collections.Generic.IEnumerable<IContentNode> contentNodes, ComposingContext composingContext);

    #region DataObjs

    /// <summary>
    /// Out variance lets a factory for a derived DataObj stand in for a factory of its base type.
    /// </summary>
    internal delegate ISpecializedDataService<TDataObj> SpecializedDataServiceFactory<out TDataObj>(IDataChild interfaceAggregator, System.Collections.Generic.IEnumerable<DataNode> nodes) where TDataObj : DataObj;

    #endregion
}
