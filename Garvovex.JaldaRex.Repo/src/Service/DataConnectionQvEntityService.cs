/*
 * Pages IxroRaEntity rows for one data connection, fixed when the service is built, in two views:
 * one for reports and one for conditions. Both queries keep only rows of that connection that are
 * not marked as deleted from their document, then keep only rows whose ObjectType string is in the
 * view's allow-list. Paging, sorting and extra filters are passed through to
 * QueryUtils.GetDataPage. The allow-lists are built once per process from enum member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.SelneTro;
using Engine.Navigator.IxroRa;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Reporting.Engine.Messages;
using NOrderBy = NHibernate.Criterion.Order;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Every query here is scoped to _connectionId. A row from another data connection never
    /// appears, whatever sorting or filters the caller passes.
    /// </summary>
    public class DataConnectionQvEntityService : BaseCrudService<IxroRaEntity>, IDataConnectionQvEntityService
    {
        /// <summary>
        /// Compared with DataConnection.Id in both queries. It is set once in the constructor and
        /// never changes afterwards.
        /// </summary>
        private readonly Guid _connectionId;
        private readonly QueryUtils _queryUtils;

        /// <summary>
        /// ToString("G") gives each enum member's name. The list is therefore matched against the
        /// stored ObjectType text, not against numeric enum values. Only IxroRaObjectType members
        /// are listed, so a row typed by a SelneTroObjectType name matches only when it shares a
        /// name with one of these members.
        /// </summary>
        private readonly static string[] ObjectTypesAllowedForReports = new[]
        {
            IxroRaObjectType.Gui.ToString( "G" ),
            IxroRaObjectType.StatisticsBox.ToString( "G" ),
            IxroRaObjectType.CycleBox.ToString( "G" ),
            IxroRaObjectType.ContainerExtension.ToString( "G" ),
            IxroRaObjectType.DownloadBox.ToString( "G" ),
            IxroRaObjectType.MapObject.ToString( "G" ),
            IxroRaObjectType.Button.ToString( "G" ),
            IxroRaObjectType.Slider.ToString( "G" ),
            IxroRaObjectType.TreeBox.ToString( "G" ),
            IxroRaObjectType.DocumentExtensionObject.ToString( "G" ),
            IxroRaObjectType.Chart.ToString( "G" ),
            IxroRaObjectType.Png.ToString( "G" ),
            IxroRaObjectType.Frame.ToString( "G" ),
            IxroRaObjectType.InputBox.ToString( "G" ),
            IxroRaObjectType.ListBox.ToString( "G" ),
            IxroRaObjectType.MultiBox.ToString( "G" ),
            IxroRaObjectType.BarcodeObject.ToString( "G" ),
            IxroRaObjectType.TableBox.ToString( "G" ),
            IxroRaObjectType.CurrentSelectionsBox.ToString( "G" ),
            IxroRaObjectType.SearchObject.ToString( "G" ),
            IxroRaObjectType.BookmarkObject.ToString( "G" ),
            IxroRaObjectType.NavigationButton.ToString( "G" ),
            IxroRaObjectType.DataViewBrowser.ToString( "G" ),
            IxroRaObjectType.LineArrow.ToString( "G" ),
            IxroRaObjectType.Container.ToString( "G" ),
            IxroRaObjectType.CustomObject.ToString( "G" ),
            IxroRaObjectType.TextBox.ToString( "G" ),
            IxroRaObjectType.GridBox.ToString( "G" ),
            IxroRaObjectType.PivotTable.ToString( "G" ),
            IxroRaObjectType.StraightTable.ToString( "G" ),
            IxroRaObjectType.BarChart.ToString( "G" ),
            IxroRaObjectType.LineChart.ToString( "G" ),
            IxroRaObjectType.PieChart.ToString( "G" ),
            IxroRaObjectType.ComboChart.ToString( "G" ),
            IxroRaObjectType.GaugeChart.ToString( "G" ),
            IxroRaObjectType.ScatterChart.ToString( "G" ),
            IxroRaObjectType.TextImage.ToString( "G" )
        };

        /// <summary>
        /// Names from SelneTroObjectType and IxroRaObjectType sit in one string array. A stored
        /// value such as "Chart" or "TextImage" matches whichever enum produced it, because both
        /// enums give the same name text. Matching goes by name only, so listing a name twice
        /// admits nothing extra.
        /// </summary>
        private readonly static string[] ObjectTypesAllowedForConditions = new[]
        {
            SelneTroObjectType.Chart.ToString( "G" ),
            SelneTroObjectType.Table.ToString( "G" ),
            SelneTroObjectType.FilterPane.ToString( "G" ),
            SelneTroObjectType.DataViewer.ToString( "G" ),
            SelneTroObjectType.Image.ToString( "G" ),
            SelneTroObjectType.TextImage.ToString( "G" ),
            SelneTroObjectType.BookmarkList.ToString( "G" ),
            SelneTroObjectType.KPI.ToString( "G" ),
            SelneTroObjectType.Annotation.ToString( "G" ),

            IxroRaObjectType.ContainerExtension.ToString( "G" ),
            IxroRaObjectType.DocumentExtensionObject.ToString( "G" ),
            IxroRaObjectType.Chart.ToString( "G" ),
            IxroRaObjectType.NavigationButton.ToString( "G" ),
            IxroRaObjectType.Png.ToString( "G" ),
            IxroRaObjectType.Frame.ToString( "G" ),
            IxroRaObjectType.InputBox.ToString( "G" ),
            IxroRaObjectType.ListBox.ToString( "G" ),
            IxroRaObjectType.MultiBox.ToString( "G" ),
            IxroRaObjectType.SearchObject.ToString( "G" ),
            IxroRaObjectType.BookmarkObject.ToString( "G" ),
            IxroRaObjectType.NavigationButton.ToString( "G" ),
            IxroRaObjectType.DataViewBrowser.ToString( "G" ),
            IxroRaObjectType.TextBox.ToString( "G" ),
            IxroRaObjectType.GridBox.ToString( "G" ),
            IxroRaObjectType.TextImage.ToString( "G" )
        };


        /// <summary>
        /// queryUtils goes to the base class and is also kept here for the two paging methods.
        /// </summary>
        public DataConnectionQvEntityService( ISessionManager sessionManager, QueryUtils queryUtils, Guid connectionId ) : base( sessionManager, queryUtils )
        {
            _queryUtils = queryUtils;
            _connectionId = connectionId;
        }

        /// <summary>
        /// Builds a QueryOver in which the Where and the And conditions combine as AND. Caller
        /// filters and sorting are then applied by GetDataPage on top of this restriction, so they
        /// can only narrow the result further.
        /// </summary>
        public DataPage<IxroRaEntity> GetDataPageForReports( int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null )
        {


            return _queryUtils.GetDataPage<IxroRaEntity, IxroRaEntity>(
                GetSession().QueryOver<IxroRaEntity>()
                    .Where( e => e.DataConnection.Id == _connectionId && !e.DeletedFromDocument )
                    .And( e => e.ObjectType.IsIn( ObjectTypesAllowedForReports ) ) , page, pageSize, sorting, filters );
        }

        /// <summary>
        /// Same connection and deletion filter as the reports view; only the allow-list differs.
        /// </summary>
        public DataPage<IxroRaEntity> GetDataPageForConditions( int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null )
        {
            return _queryUtils.GetDataPage<IxroRaEntity, IxroRaEntity>(
                GetSession().QueryOver<IxroRaEntity>()
                    .Where( e => e.DataConnection.Id == _connectionId && !e.DeletedFromDocument )
                    .And( e => e.ObjectType.IsIn( ObjectTypesAllowedForConditions ) ) , page, pageSize, sorting, filters );
        }
    }
}
