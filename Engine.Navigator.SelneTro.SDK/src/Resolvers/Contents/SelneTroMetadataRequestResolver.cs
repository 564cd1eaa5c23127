/*
 * Answers a document-metadata request for a SelneTro app with two products built from the same
 * app: a cache `Document` and an `IxroRaDocumentMetadata`. The cache lists variables, fields,
 * sheets and sheet objects as `Entity` items, and sheet objects get image, table and level
 * settings. The metadata lists variables, sheets and their objects, and every field with its
 * fetched possible values. `Resolve` runs the cache step and then the metadata step on the calling
 * thread. It serializes the cache to JSON and returns both in one response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Engine.Navigator.SelneTro.SDK.Extensions;
using log4net;
using Newtonsoft.Json;
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages.UnifiedCache;
using SelneTro.Client;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    /// <summary>
    /// Resolver for `IxroRaDocumentMetadataRequest`; it keeps no per-request state in fields, so
    /// each call to `Resolve` works only from its arguments and the logger.
    /// </summary>
    internal class SelneTroMetadataRequestResolver : BaseContentRequestResolver<IxroRaDocumentMetadataRequest>
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SelneTroMetadataRequestResolver));

        /// <summary>
        /// Builds the cache first and the metadata second, each from its own fresh reads of the
        /// app's variable, field and sheet lists. The cache travels as UTF-8 bytes of its
        /// Newtonsoft JSON form, while the metadata object is attached as is.
        /// </summary>
        public override IContentResponse Resolve(SenseApp senseApp, IxroRaDocumentMetadataRequest request)
        {
            // generate the cache
            var cache = GenerateCache(senseApp, request);
            var cacheString = JsonConvert.SerializeObject(cache);

            // generate the domain metadata
            var metadata = this.GenerateDocumentMetadata(senseApp, request.MaxPerFieldPrefetchedValues);

            // The response is constructed from the request, and only `Cache` and `Metadata` are
            // set here.
            return new IxroRaDocumentMetadataResponse(request)
            {
                Cache = Encoding.UTF8.GetBytes(cacheString),
                Metadata = metadata
            };
        }

        /// <summary>
        /// Fills variables, then sheets with their child objects, then fields, timing each phase
        /// with `DateTime.Now` for a closing debug line. The field phase starts one async task per
        /// field and then blocks on all of them. The result's field order follows the field list,
        /// because `WhenAll` returns results in task order.
        /// </summary>
        protected IxroRaDocumentMetadata GenerateDocumentMetadata(SenseApp app, int maxPerFieldPrefetchedValues)
        {
            var dtStart = DateTime.Now;
            var metadata = new IxroRaDocumentMetadata();

            // The app id is used only in log messages.
            string appId = app.App.Session.Session.AppIdentifier.AppId;

            _log.DebugFormat("STARTING METADATA EXTRACTION -- App Id : {0}", appId);



            // add all the variables
            var dtStartV = DateTime.Now;

            foreach (var variable in app.GetVariableList().Items)
            {
                _log.DebugFormat("METADATA EXTRACTION -- App Id : {0} -- VARIABLE : {1}", appId, variable.Info.Id);

                // Variable ids are built the same way as in `GenerateCache` (`VariableIdPrefix` +
                // name), so a variable's metadata id and its cache entity id are equal strings. A
                // variable counts as system when it is either a config or a reserved variable.
                var currVariable = new VariableMetadata
                {
                    Id = Constants.VariableIdPrefix + variable.Name,
                    Name = variable.Name,
                    IsSystem = variable.IsConfig || variable.IsReserved
                };
                metadata.Variables.Add(currVariable);
            }
            var dtEndV = DateTime.Now;



            // add all the objects
            var dtStartOs = DateTime.Now;

            foreach (var sheetRow in app.GetSheetList().Items)
            {
                _log.DebugFormat("METADATA EXTRACTION -- App Id : {0} -- SHEETS : {1}", appId, sheetRow.Info.Id);

                // Each sheet gets its own entry before its children, so the list alternates
                // between a sheet entry and that sheet's objects.
                metadata.Objects.Add(new ObjectMetadata()
                {
                    Id = Constants.SheetIdPrefix + sheetRow.Info.Id,
                    Name = sheetRow.Data.Title,
                    Type = SelneTroObjectType.sheet.ToString()
                });

                var sheet = app.App.GetSheet(sheetRow.Info.Id); // get the sheet object
                // Null children are filtered out so that `Id` and the type checks below never see
                // a null.
                var sheetObjects = sheet.Children.Where( child => child != null );  // get all the child objects from this sheet
                foreach (var sheetObject in sheetObjects)
                {                    
                    _log.DebugFormat("METADATA EXTRACTION -- App Id : {0} -- SHEETOBJECT : {1}", appId, sheetObject.Id);

                    // The `as` cast gives null for children that are not `VisualizationBase`;
                    // `ComputeTitle` handles that null.
                    var visualizationBaseObj = sheetObject as global::SelneTro.Client.Visualizations.VisualizationBase;
                    var title = ComputeTitle(app.App, visualizationBaseObj);

                    _log.DebugFormat("sheetObj id = {0}", sheetObject.Id);

                    metadata.Objects.Add(new ObjectMetadata()
                    {
                        Id = Constants.SheetObjectIdPrefix + sheetObject.Id,
                        Name = title,
                        Type = getSheetObjectType(sheetObject).ToString()
                    });                    
                }
            }
            var dtEndOs = DateTime.Now;



            // generate all the Field Metadata asynchronously


            // add all the field values
            var dtStartF = DateTime.Now;

            IFieldList fieldList = app.GetFieldList();          
            // `Count()` walks `Items` once just to get the total used in the "(n/total)" log text.
            var fieldsCount = fieldList.Items.Count();
            int counter = 0;

            var tasks = new List<Task<FieldMetadata>>();
            foreach (var field in fieldList.Items)
            {
                // Incremented before use, so the first field is logged as 1, not 0.
                ++counter;
                // Each call runs synchronously up to its first incomplete await (the
                // field-description lookup and first log line), so those parts happen one field at
                // a time inside this loop. Only the value fetches can overlap.
                tasks.Add(MakeFieldMetadataAsync(fieldsCount, counter, app.App, field, maxPerFieldPrefetchedValues));                
            }

            // `.Result` blocks this thread until every field task has finished. If any task
            // faults, the exception surfaces here wrapped in an `AggregateException`.
            metadata.Fields.AddRange(Task.WhenAll(tasks).Result);

            var dtEndF = DateTime.Now;

            var dtEnd = DateTime.Now;

            double dtTot = (dtEnd - dtStart).TotalSeconds;
            double dtV = (dtEndV - dtStartV).TotalSeconds;
            double dtO = (dtEndOs - dtStartOs).TotalSeconds;
            double dtF = (dtEndF - dtStartF).TotalSeconds;

            _log.DebugFormat("METADATA EXTRACTION -- App Id : {0}, dtTot: {1:N3}, dtVar: {2:N3}, dtSheet: {3:N3}, dtField: {4:N3}", appId, dtTot, dtV, dtO, dtF);

            return metadata;
        }

        /// <summary>
        /// `ttot` and `ccnt` serve only for the progress log, for example field 3 of 10 logs
        /// "(3/10)". `maxPerFieldPrefetchedValues` is passed through to the possible-values query.
        /// </summary>
        private async Task<FieldMetadata> MakeFieldMetadataAsync(int ttot, int ccnt, IApp app, Garvovex.Engine.NxFieldDescription field, int maxPerFieldPrefetchedValues)
        {
            var fieldDesc = app.GetFieldDescription(field.Name);

            var valsForMetadata = new List<FieldMetadataValue>();

            var fieldId = Constants.FieldIdPrefix + field.Name;

            var cardinality = fieldDesc.Cardinal;
            var appId = app.Session.Session.AppIdentifier.AppId;

            _log.DebugFormat("METADATA EXTRACTION -- App Id : {0} -- Field idx : ({1}/{2}) -- Field name : '{3}' -- Rows : {4} -- MaxRows : {5} ",
                                appId, ccnt, ttot, fieldId, cardinality, maxPerFieldPrefetchedValues);

            // The final `false` argument is passed as is to `GetPossibleFieldValuesAsync`.
            var vals = await app.GetPossibleFieldValuesAsync(field.Name, maxPerFieldPrefetchedValues, false);

            // Non-numeric cells get a null `NumericValue`, and a null cell text becomes an empty
            // `DisplayValue`. For example, a numeric cell with value 5 and text "5" yields (5,
            // "5").
            vals.ForEachCell(cell  => valsForMetadata.Add( new FieldMetadataValue()
                                                    {
                                                        NumericValue = cell.IsNumeric() ? (double?)cell.Num : null,
                                                        DisplayValue = cell.Text ?? ""
                                                    }));

            _log.DebugFormat("METADATA EXTRACTION -- Done -- App Id : {0} -- Field idx : ({1}/{2}) -- Field name : '{3}' -- Rows : {4} -- MaxRows : {5} ",
                    appId, ccnt, ttot, fieldId, cardinality, maxPerFieldPrefetchedValues);

            var currField = new FieldMetadata();
            currField.Id = fieldId;
            currField.Name = fieldDesc.Name;
            currField.IsNumeric = fieldDesc.IsNumeric;
            currField.IsSystem = fieldDesc.IsSystem;
            // `ValuesCount` comes from the field description's `Cardinal`, not from counting
            // `Values`, so it does not depend on how many values were fetched.
            currField.ValuesCount = cardinality;
            currField.Values = valsForMetadata;
            return currField;
        }

        /// <summary>
        /// A title with a string expression is evaluated by the app, and otherwise the stored title
        /// is converted directly. A null object or missing title also goes through the direct
        /// conversion, because `?.` makes `title` null.
        /// </summary>
        private static string ComputeTitle(IApp app, global::SelneTro.Client.Visualizations.IVisualizationBase visualizationBaseObj)
        {
            var title = visualizationBaseObj?.GetActiveProperties().As<global::SelneTro.Client.Visualizations.VisualizationBaseProperties>().Title;
            if (title != null && title.StringExpression != null)
            {
                // compute title from expression
                var expr = title.StringExpression.Expr;
                return app.Evaluate(expr);
            }
            else
            {
                // return raw title
                return (string)title;           
            }
        }

        /// <summary>
        /// `variables` and `fields` are lazy `Select` queries, so their entities, including each
        /// `GetFieldDescription` call for field value types, are only created when the `Union`
        /// chain is materialized by `ToArray` while the document is built. Sheets and sheet
        /// objects, by contrast, are collected eagerly in the loop.
        /// </summary>
        protected Document GenerateCache(SenseApp senseApp, IxroRaDocumentMetadataRequest request)
        {
            var appId = senseApp.App.Session.Session.AppIdentifier.AppId;
            _log.DebugFormat("CACHE GENERATION -- GETTING VARIABLES... -- App Id : {0}", appId);
            var variables = senseApp.GetVariableList().Items
                .Select(variable => new Entity
                {
                    Id = Constants.VariableIdPrefix + variable.Name,
                    Name = variable.Name,
                    IsSystem = variable.IsSystem(),
                    VariableSettings = new VariableSettings
                    {
                    }
                });

            _log.DebugFormat("CACHE GENERATION -- GETTING FIELDS... -- App Id : {0}", appId);
            var fl = senseApp.GetFieldList();
            var fields = fl.Items.Select(field => new Entity
            {
                Id = Constants.FieldIdPrefix + field.Name,
                Name = field.Name,
                IsSystem = field.IsSystem,
                FieldSettings = new FieldSettings
                {
                    ValueType = senseApp.App.GetFieldDescription(field.Name).GetFieldValueType()
                }
            });

            var sheetsEntities = new List<Entity>();
            var sheetObjectsEntities = new List<Entity>();

            // `GetSheets()` is called here for the count and again for the loop, and
            // `CreateEntityFromObject` calls it once more per object.
            int sheetsCount = senseApp.GetSheets().Count();
            int sheetsCounter = 0;
            _log.DebugFormat("CACHE GENERATION -- GETTING SHEET OBJECTS... -- App Id : {0}", appId);
            foreach (var sheet in senseApp.GetSheets())
            {
                _log.DebugFormat("CACHE GENERATION -- GETTING SHEET {0}/{1} -- App Id : {2}", ++sheetsCounter, sheetsCount, appId);

                sheetsEntities.Add(new Entity
                {
                    Id = Constants.SheetIdPrefix + sheet.Id,
                    Label = sheet.Properties.MetaDef.Title
                });

                // Child infos are resolved to full generic objects up front, and `ToList` makes
                // the count below and the loop share one enumeration.
                var childs = sheet.GetChildInfos().Select(i => senseApp.App.GetGenericObject(i.Id)).ToList();

                var sheetObjects = childs;

                int sheetObjCount = sheetObjects.Count();                
                int currSheetObjCount = 0;
                foreach (var sheetObj in sheetObjects)
                {
                    _log.DebugFormat("CACHE GENERATION -- GETTING SHEETOBJECT... {0}/{1} of SHEET {2}/{3} -- App Id : {4}", ++currSheetObjCount, sheetObjCount, sheetsCounter, sheetsCount, appId);

                    var id = sheetObj.Id;

                    _log.DebugFormat("sheetObj id = {0}", id);

                    var entity = CreateEntityFromObject(senseApp, sheetObj);
                    sheetObjectsEntities.Add(entity);

                    // The check avoids building the support string when debug logging is off.
                    if (_log.IsDebugEnabled) _log.DebugFormat("sheetObj id {0} {1}", id, PrintSupportLog(entity));
                }
            }

            _log.DebugFormat("CACHE GENERATION -- BUILDING DOCUMENT... -- App Id : {0}", appId);
            var document = new Document
            {
                Id = request.ConnectionId,
                Provider = senseApp.GetConnectionString().Navigator,
                ConnectionString = senseApp.GetConnectionString().GetConnectionStringUniqueId(),
                Entities = variables.Union(fields).Union(sheetsEntities).Union(sheetObjectsEntities).ToArray(),
                EntityTypes = (EntityType)4095
            };

            _log.DebugFormat("CACHE GENERATION -- COMPLETED!!! -- App Id : {0}", appId);
            return document;
        }



        /// <summary>
        /// Reports which optional settings an entity carries, as booleans in the order image,
        /// table, level. For example, a table object without filterable columns gives "support
        /// (r,t,l) = (True,True,False)".
        /// </summary>
        private static string PrintSupportLog(Entity entity)
        {
            var imageSettings = entity.ImageSettings != null;
            var tableSettings = entity.TableSettings != null;
            var levelSettings = entity.LevelSettings != null;

            return $"support (r,t,l) = ({imageSettings},{tableSettings},{levelSettings})";
        }

        /// <summary>
        /// Every object gets image settings. Objects for which `CalanvaLixData()` is true also get
        /// table, title and cell settings, and level settings are added only when the object also
        /// has filterable columns. Title and name come from the object id and its "title" property.
        /// </summary>
        private static Entity CreateEntityFromObject(SenseApp senseApp, IGenericObject genericObject)
        {
            var id = genericObject.Id;
            var result = new Entity
            {
                Id = Constants.SheetObjectIdPrefix + id,
                Name = id,
                Label = (string)genericObject.GetActiveProperties().Get<StringExpressionContainer>("title") ?? (StringExpressionContainer)"<no title>",
                IsSystem = false
            };

            // 1920 and 1080 are passed to `GetWidthAndHeight` alongside all sheets. Index 0 of the
            // result is used as width and index 1 as height.
            var widthHeight = genericObject.GetWidthAndHeight(senseApp.GetSheets(), 1920, 1080);

            result.ImageSettings = new ImageSettings
            {
                MaxDpi = 96,
                MaxZoom = 1.0,
                ResizeType = ResizeType.Resize,
                Width = widthHeight[0],
                Height = widthHeight[1],
                CustomProperties = new CustomProperties
                {
                    new CustomProperty
                    {
                        // The same filter custom property, shown as a bookmark selector, is
                        // attached to both the image settings and the table settings.
                        Id = "FilterID", ValueId = "IxroraApplication.FilterID", Label = "Filter",
                        JaldaRexEntitySettings =
                        {
                            Caption = "Filter",
                            EntityType = SelectableEntityType.BookMark
                        }
                    }
                }
            };

            if (genericObject.CalanvaLixData())
            {
                result.TableSettings = new TableSettings
                {
                    Columns = DistinctBy(genericObject.ToEntitiesWithColumnSettings(senseApp, false), e => e.Id).ToArray(),
                    CustomProperties = new CustomProperties
                    {
                        new CustomProperty
                        {
                            Id = "FilterID", ValueId = "IxroraApplication.FilterID", Label = "Filter",
                            JaldaRexEntitySettings =
                            {
                                Caption = "Filter",
                                EntityType = SelectableEntityType.BookMark
                            }
                        }
                    }
                };

                if (genericObject.HasFilterableColumns(senseApp.App))
                {
                    result.LevelSettings = new LevelSettings
                    {
                        Fields = DistinctBy(genericObject.ToEntitiesWithLevelFieldSettings(senseApp, true), e => e.Id).ToArray()
                    };
                }

                result.TitleSettings = new TitleSettings();
                result.CellSettings = new CellSettings();
            }

            return result;
        }

        /// <summary>
        /// Groups by key and keeps each group's first item, in order of first appearance. For
        /// example, ids A, B, A, C give A (the first one), B, C.
        /// </summary>
        private static IEnumerable<T> DistinctBy<T, T1>(IEnumerable<T> items, Func<T, T1> func)
        {
            return items.GroupBy(func).Select(x => x.First());
        }



        /// <summary>
        /// Checks run top to bottom and the first matching runtime type wins. An object matching
        /// none of them maps to `unknown`.
        /// </summary>
        private SelneTroObjectType getSheetObjectType(IGenericObject genericObj)
        {
            if (genericObj is global::SelneTro.Client.Visualizations.Barchart) return SelneTroObjectType.barChart;
            if (genericObj is global::SelneTro.Client.Visualizations.Combochart) return SelneTroObjectType.comboChart;
            if (genericObj is global::SelneTro.Client.Visualizations.Filterpane) return SelneTroObjectType.filterPanel;
            if (genericObj is global::SelneTro.Client.Visualizations.Gauge) return SelneTroObjectType.gauge;
            if (genericObj is global::SelneTro.Client.Visualizations.Kpi) return SelneTroObjectType.kpi;                
            if (genericObj is global::SelneTro.Client.Visualizations.Linechart) return SelneTroObjectType.lineChart;
            if (genericObj is global::SelneTro.Client.Visualizations.Listbox) return SelneTroObjectType.listbox;
            if (genericObj is global::SelneTro.Client.Visualizations.Map) return SelneTroObjectType.map;
            if (genericObj is global::SelneTro.Client.Visualizations.Piechart) return SelneTroObjectType.pieChart;
            if (genericObj is global::SelneTro.Client.Visualizations.Pivottable) return SelneTroObjectType.pivotTable;
            if (genericObj is global::SelneTro.Client.Visualizations.Scatterplot) return SelneTroObjectType.scatterChart;
            if (genericObj is global::SelneTro.Client.Visualizations.Table) return SelneTroObjectType.table;
            if (genericObj is global::SelneTro.Client.Visualizations.TextImage) return SelneTroObjectType.textNImage;
            if (genericObj is global::SelneTro.Client.Visualizations.Treemap) return SelneTroObjectType.treeMap;
            if (genericObj is global::SelneTro.Client.Visualizations.Widget) return SelneTroObjectType.widget;

            return SelneTroObjectType.unknown;
        }

    }
}
