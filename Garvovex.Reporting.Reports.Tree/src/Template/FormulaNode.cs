/*
 * Formula template leaf node: it sends Settings.Formula with the connection and execution id in a
 * FormulaNodeRequest. It turns the engine's FormulaNodeResponse into a content FormulaNode
 * carrying the value, the display value and the connection string. An empty response cannot be
 * rendered and throws.
 */
using System;
using Autofac;
using Autofac.Core;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Content = Garvovex.Reporting.Reports.Tree.Content;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class FormulaNode : TemplateLeafNode<FormulaNode, FormulaNodeSettings, Content.FormulaNode, FormulaNodeRequest, FormulaNodeResponse>
	{
		public FormulaNode(string templateId)
			: base(templateId)
		{
		}

		public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
		{
			return new FormulaNodeRequest(ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId], transformationCtx.Configuration.ExecutionId)
			       {
			       	Formula = Settings.Formula
			       };
		}

		public override Content.FormulaNode ApplyResponse(FormulaNodeResponse response, TcTransformationContext transformationCtx)
		{
			return new Content.FormulaNode(this)
			{
                ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId),
                Value = response.Value,
                DisplayValue = response.DisplayValue,
			};
		}

		public override Content.FormulaNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
		{
			// Every empty response throws NotSupportedException whose message names the formula
			// and the applied filters; the configuration's EmptyStrategy is not consulted here.
			throw new NotSupportedException(string.Format("Cannot apply formula {0} due to invalid selections {1}", Settings.Formula, response.AppliedFilters));
		}

	}
}
