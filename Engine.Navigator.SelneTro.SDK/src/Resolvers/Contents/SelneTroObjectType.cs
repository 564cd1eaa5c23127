namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    /// <summary>
    /// Object types the metadata import reports; their names become ObjectMetadata.Type.
    /// </summary>
    public enum SelneTroObjectType
    {
        unknown,
        sheet,
        barChart,
        comboChart,
        filterPanel,
        gauge,
        kpi,
        lineChart,
        listbox,
        map,
        pieChart,
        pivotTable,
        scatterChart,
        table,
        textNImage,
        treeMap,
        widget,
    }
}
