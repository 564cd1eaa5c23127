using System.Collections.Generic;
using System.Linq;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.DataAdapters
{
	internal partial class DataDoc
	{
		/// <summary>
		/// Builds the document of one connection: its id is the connection id, its file name the
		/// connection string. Object nodes become one entity per object id, with contained nodes
		/// (columns, dataset fields) joining the entity of their parent object; the other nodes
		/// (formulas, custom datasets) are kept for the data objects created on demand.
		/// </summary>
		private void InitializeWith(IContentNode[] contentNodes)
		{
			var first = contentNodes.FirstOrDefault(n => n.TemplateNode != null);
			_id = first?.GetConnectionId();
			_filename = first?.ConnectionString;

			var nodes = contentNodes.Where(n => n.TemplateNode != null).Distinct().ToArray();

			var parentObjectIds = nodes
				.Select(n => n.TemplateNode)
				.Where(tn => tn is ITemplateObjectNode && !(tn is ITemplateContainedNode))
				.GroupBy(tn => tn.TemplateId)
				.ToDictionary(g => g.Key, g => ((ITemplateObjectNode)g.First()).ObjectId);

			string ObjectIdOf(ITemplateObjectNode templateNode)
			{
				return templateNode is ITemplateContainedNode contained &&
				       contained.TemplateParentId != null &&
				       parentObjectIds.TryGetValue(contained.TemplateParentId, out var parentObjectId)
					? parentObjectId
					: templateNode.ObjectId;
			}

			_entities.Clear();
			foreach (var entityNodes in nodes
				.Where(n => n.TemplateNode is ITemplateObjectNode)
				.GroupBy(n => ObjectIdOf((ITemplateObjectNode)n.TemplateNode))
				.Where(g => g.Key != null))
			{
				var entityNodesArray = entityNodes.ToArray();
				_entities.Add(entityNodes.Key, _dataEntityFactory(this, entityNodesArray,
					entityNodesArray.Select(n => n.TemplateNode.Settings).Distinct()));
			}

			_dataObjNodes.Clear();
			_dataObjNodes.AddRange(nodes.Where(n => !(n.TemplateNode is ITemplateObjectNode)));
		}
	}
}
