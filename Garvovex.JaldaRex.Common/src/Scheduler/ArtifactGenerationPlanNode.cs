/*
 * Turns a content tree into artifact generation requests and gathers their responses into one
 * result for the next plan nodes. GenerateRequests either sends the whole tree as one request or,
 * for a report tree, sends one request per report container, resolving dynamic file names from
 * variable and cycle values, and records every request id it creates. Accepts and ApplyResponse
 * match responses against those ids. Without cycling, the first response decides the result. With
 * cycling, each document is cached under a unique name until no request is outstanding, then the
 * cache is zipped and passed to destination successors, or failure successors receive the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using static Garvovex.Utils.ZipUtils;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Producer;
using Garvovex.Printing;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Utils;
using Garvovex.Printing.Trees.Template;
using Garvovex.Printing.Trees;

namespace Garvovex.JaldaRex.Common.Scheduler
{
	
	public class ArtifactGenerationPlanNode : PlanNode
	{
		/// <summary>
		/// Ids of requests still awaiting a response. Every access is locked because
		/// GenerateRequests, Accepts and ApplyResponse all read or change this list.
		/// </summary>
		private readonly List<Guid> _requestIds = new List<Guid>();
		/// <summary>
		/// Documents collected in cycle mode, one entry per response, including failed ones. It is
		/// zipped once the last response arrives.
		/// </summary>
		private List<FileBag> filesContentCache = new List<FileBag>();
		/// <summary>
		/// Inserted before the extension of a failed document's cached name, so "a.pdf" becomes
		/// "a__[FAILED]__.pdf".
		/// </summary>
		private string failure_chunk = "__[FAILED]__";
		/// <summary>
		/// One message per failed cycled document. Comparing its count with the cache count shows
		/// whether every document failed.
		/// </summary>
		private List<string> _failedDocs = new List<string>();

		/// <summary>
		/// Base variable list that each container's resolution starts from, through
		/// VariableBag.cloneList.
		/// </summary>
		public List<VariableBag> VariableValues;
		/// <summary>
		/// Shared by the container loop and BuildSuccess. When a container has no dynamic naming
		/// node, the values from the last container that had one stay in place.
		/// </summary>
		List<VariableBag> _resolvedVariableValues;
		List<CycleValueBag> _resolvedCycleValues;

		public Template Template { get; set; }
		public ContentTree ContentTree { get; set; }
		public OutputSettings OutputSettings { get; set; }
		public bool HasDynamicName { get; set; }
		public bool HasCycle { get; set; }

		public ArtifactGenerationPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
		{

		}

        /// <summary>
        /// Links both directions, so the successor can also reach this node through its
        /// Predecessors.
        /// </summary>
        public void AddSuccessor(DestinationPublishingPlanNode successor)
		{
			Successors.Add(successor);
			successor.Predecessors.Add(this);
		}

        public void AddSuccessor(ReportFailurePlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }
        
        public override List<IContentNodeRequest> GenerateRequests()
		{
			if (ContentTree != null && ContentTree.Root is ReportTreeRootNode)
			{
				//if all are failedReports, return an error request.
				if (ContentTree.Root.Children.All(n => n is FailedReportNode))
				{
					var request = new ArtifactFailureRequest(ExecutionId)
					{
						GenerationException = ContentTree.Root.Children.OfType<FailedReportNode>().First().GenerationException
					}; 

					lock (_requestIds) _requestIds.Add(request.RequestId);

					return new List<IContentNodeRequest> { request };
				}
				
				List<IContentNodeRequest> toReturn = new List<IContentNodeRequest>();

				// Every descendant from Y is scanned, so report containers at any depth each
				// produce their own request.
				List<ContentNode> descendants = ContentTree.Root.Y(node => node.Children).ToList();
                
				foreach (ReportContainerNode reportContainerNode in descendants.OfType<ReportContainerNode>())
                {
                    // dynamic name node for this container
                    var dnn = reportContainerNode.Children.FirstOrDefault(n => n is DynamicNamingNode) as DynamicNamingNode;

                    // content node: report or document, has no dynamic naming node if had failed
                    var icn = reportContainerNode.Children.FirstOrDefault(n => n is IReportContentNode) as IReportContentNode;

                    // A container with no naming node but with a failed child yields only a
                    // failure request. The continue skips the resolution and request building
                    // below.
                    if (dnn == null)
                    {
                        if (reportContainerNode.Children.Any(n => n is FailedReportNode))
                        {
                            var request = new ArtifactFailureRequest(ExecutionId)
                            {
                                GenerationException = reportContainerNode.Children.OfType<FailedReportNode>().First().GenerationException
                            };
                            toReturn.Add(request);
                            lock (_requestIds) _requestIds.Add(request.RequestId);
                            continue;
                        }
                    }

                    if (dnn != null)
                    {
                        // A new list is built for each container so one container's cycle fields
                        // never leak into another's request.
                        _resolvedCycleValues = new List<CycleValueBag>();

                        // Set the resolved values FROM the dataset fields
                        foreach (var df in dnn.Children.Where(n => n is DatasetFieldNode))
						{
                            var dfn = ((DatasetFieldNode)df);
							_resolvedCycleValues.Add(new CycleValueBag {
								ConnectionId = dfn.TemplateNode.ConnectionId,
								TemplateId = dfn.TemplateNode.TemplateId,
								FieldName = dfn.TemplateNode.ObjectId,
								DisplayValue = dfn.DisplayValue
							});
                        }

						// Starts from the plan's variables. The loop below then overwrites only
						// the matching entries for this container.
						_resolvedVariableValues = VariableBag.cloneList(VariableValues);

                        // Set the resolved values FROM the user input node
                        foreach (var sv in dnn.Children.Where(n => n is SingleValueNode))
                        {
                            var svn = ((SingleValueNode)sv);
                            // Only variables of type "IxroRa" whose name and connection
                            // match the user input node are overwritten. Inputs with no matching
                            // variable are ignored.
                            var variable = _resolvedVariableValues.FirstOrDefault(v => v.ConnectionId == svn.TemplateNode.ConnectionId && v.Name == svn.TemplateNode.TemplateId && v.VariableType == "IxroRa");
                            if (variable != null)
                            {
                                variable.Value = svn.Value == null ? null : svn.Value.ToString();
                                variable.ResolvedValue = svn.DisplayValue;
                            }
                        }
					}

                    // No report content means the container failed. A failure request is still
                    // sent, carrying the resolved names, so the failure can be named the same way
                    // a success would be.
                    if (icn == null)
                    {
                        var request = new ArtifactFailureRequest(ExecutionId)
                        {
                            GenerationException = reportContainerNode.Children.OfType<FailedReportNode>().First().GenerationException,
                            DynamicNamingResolvedFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, false, false),
                            DynamicNamingResolvedZipFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, true, false),
                            DynamicNamingResolvedCycledFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, false, true)
						};
                        toReturn.Add(request);
                        lock (_requestIds) _requestIds.Add(request.RequestId);
                    }
                    else
                    {
                        // Only this container's subtree is sent, with a template tree rooted at
                        // the matching template node and the shared template source binary, so
                        // each request produces one document.
                        var request = new ArtifactGenerationRequest(PlanId)
                        {
                            CanTriggerMoreRequests = false,
                            OutputSettings = OutputSettings,
                            ContentTree = new ContentTree((ContentNode)icn),
                            Template = new Garvovex.Printing.Trees.Template.Template { TemplateSourceBinary = Template.TemplateSourceBinary, Tree = new TemplateTree(icn.TemplateNode) },
                            CycleValues = _resolvedCycleValues,
                            VariableValues = _resolvedVariableValues,
                            DynamicNamingResolvedFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, false, false),
                            DynamicNamingResolvedZipFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, true, false),
                            DynamicNamingResolvedCycledFileName = GetDynamicFileName(_resolvedVariableValues, _resolvedCycleValues, OutputSettings, false, true)
						};
                        
                        lock (_requestIds) _requestIds.Add(request.RequestId);

                        toReturn.Add(request);
                    }
                }
                
                return toReturn;
			}	
			else
			{
				// A non-report tree is sent whole as one request with empty value lists, so its
				// response settles the node in one step.
				var request = new ArtifactGenerationRequest(PlanId)
				{
					CanTriggerMoreRequests = false,
					OutputSettings = OutputSettings,
					ContentTree = ContentTree,
					Template = Template,
					CycleValues = new List<CycleValueBag>(),
					VariableValues = new List<VariableBag>(),
				};

				lock (_requestIds) _requestIds.Add(request.RequestId);

				return new List<IContentNodeRequest> { request };
			}
		}

		public static string GetDynamicFileName(List<VariableBag> VariableValues, List<CycleValueBag> CycleValues, OutputSettings OutputSettings, bool isZipFileName, bool isCycled)
		{
			string fileName = "";

			// Parts are appended in Position order. Variables not flagged as file-name variables
			// contribute nothing.
			foreach (VariableBag v in VariableValues.Where(v => v.IsFileNameVariable).OrderBy(v => v.Position))
			{
				if (v.VariableType == "Field")
				{
					// Field variables take their text from the cycle value with the same field
					// name and connection. With no match they add nothing.
					var cycleVar = CycleValues.FirstOrDefault(c => c.FieldName == v.Name && c.ConnectionId == v.ConnectionId);
					if (cycleVar != null)
					{
						// if zipFile then remove the field namespace
                        if (isZipFileName)
                        {
                            fileName += cycleVar.FieldName.Replace("F\\", "");
                        }
						else
						{
                            fileName += cycleVar.DisplayValue;
						}
					}
				}
				else
				{
					if (v.Value != null)
					{
						// User variables contribute their raw value; other variables contribute
						// their resolved value.
						if (SystemTags.IsUserVar(v.Value))
						{
	                        fileName += v.Value;
						}
						else
						{
	                        fileName += v.ResolvedValue;
	                    }
					}
				}
			}
						
			// Replaces every character the platform rejects in file names with an underscore, so a
			// display value such as "A/B" becomes "A_B".
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				fileName = fileName.Replace(c, '_');
			}

			if (string.IsNullOrWhiteSpace(fileName))
			{
				// if nothing was resolved
				fileName = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH-mm-ss-K");
            }

            // Only names of individual cycled documents get an extension. Zip names and non-cycled
            // names are returned bare.
            if (isZipFileName == false)
            {
                if (isCycled)
                {
                    // The cast throws InvalidCastException unless OutputSettings is a
                    // ReportOutputSettings. For example, OutputFormat "PDF" yields ".pdf", while
                    // htm or html yields ".zip".
                    string extension = ((ReportOutputSettings)OutputSettings).OutputFormat.ToLowerInvariant();
                    if (extension == "htm" || extension == "html")
                    {
                        extension = "zip";
                    }
                    fileName += "." + extension;
                }
            }

			return fileName;
		}

		
		public override NextPlanStep ApplyResponse(IContentNodeResponse response)
		{
			ArtifactGenerationResponse artifactResponse = response as ArtifactGenerationResponse;
			bool noCache = false;
			if (artifactResponse != null)
			{
				//if failed store failed string
				if(artifactResponse.GenerationException != null ||  artifactResponse.FileContent == null)
				{
				    // Without cycling there is a single document, so its failure fails the whole
				    // node at once.
				    if (!HasCycle)
				    {
				        return BuildFailure(new Exception(artifactResponse.GenerationException ?? "Report production returned a null file content"));
                    }
				    // In cycle mode a failure is kept as a cache entry under a marked name, so the
				    // document count still matches the responses received.
				    noCache = true;
				    _failedDocs.Add(artifactResponse.GenerationException ?? "Report production returned a null file content");
				}

                // Non-cycled success uses the resolved file name only when dynamic naming is
                // enabled. Otherwise null keeps each destination's existing FileName.
                if (!HasCycle)
                {
                    return BuildSuccess(
                        artifactResponse.FileContent, 
                        HasDynamicName 
                            ? artifactResponse.DynamicNamingResolvedFileName : null, 
                        false);
                }

                lock (filesContentCache)
                {
                    string name = artifactResponse.DynamicNamingResolvedCycledFileName;
                    if (noCache)
                    {
                        name = Path.GetFileNameWithoutExtension(name) +
                               failure_chunk + Path.GetExtension(name);
                    }
                    // Numbering starts at 2, so the first duplicate of "a.pdf" becomes
                    // "a__(2).pdf" and the original keeps its plain name.
                    var duplicateCounter = 2;
                    var patternFile = "__({0})";
                    var resultFilename = name;
                    while (filesContentCache.Any(bag => bag.FileName == resultFilename))
                    {
                        if (duplicateCounter == 2)
                        {
                            name = EscapeFormatBraces(Path.GetFileNameWithoutExtension(name)) +
                                   patternFile + EscapeFormatBraces(Path.GetExtension(name));
                        }

                        // The first pass rewrites name into a format pattern once, so "a.pdf"
                        // yields "a__(2).pdf", then "a__(3).pdf", and so on until no cached file
                        // has that name. Braces already present in the name are escaped so they
                        // stay literal.
                        resultFilename = string.Format(name, duplicateCounter);
                        duplicateCounter++;
                    }

                    filesContentCache.Add(new FileBag
                    {
                        FileContent = artifactResponse.FileContent,
                        FileName = resultFilename
                    });
                }

                // The response is removed before counting, so the last outstanding response is the
                // one that goes on to the zip or failure step below.
                lock (_requestIds)
				{
					_requestIds.Remove(response.RequestId);
					if (_requestIds.Count != 0)
					{
						return new WaitForCompletion();
					}
				}

                // Each cycled response adds one cache entry and each failure adds one message, so
                // equal counts mean no document succeeded.
                if (_failedDocs.Count == filesContentCache.Count)
                {
                    var failMessage = "";
                    if (_failedDocs.Count <= 8)
                        failMessage = String.Join("\n", _failedDocs);
                    else
                    {
                        // With 10 failures, the first 8 messages are joined, followed by "(showing
                        // 8 of 10 failures)".
                        failMessage = String.Join("\n", _failedDocs.Take(8));
                        failMessage += string.Format("\n\n(showing 8 of {0} failures)", _failedDocs.Count);
                    }

                    return BuildFailure(new Exception(
                        string.Format("All documents failed to generate:\n {0}", failMessage)));
                }

                byte[] zip = ZipUtils.CreateZipStream(filesContentCache);

                // The zip name comes from whichever response arrived last. The warnings flag is
                // set when some documents failed but at least one succeeded.
                return BuildSuccess(zip, artifactResponse.DynamicNamingResolvedZipFileName, _failedDocs.Count > 0);
			}

			var failureResponse = response as FailureContentNodeResponse;
            if (failureResponse != null)
            {
                return BuildFailure(failureResponse.Exception);
            }

            // Any response type other than the two handled above is rejected. Accepts filters to
            // the same two types, so this is reached only when that check was bypassed.
            throw new ArgumentException("Cannot process response in ArtifactGenerationPlanNode", "response");
        }

		/// <summary>
		/// Doubling the braces makes string.Format print them literally, so "{x}.pdf" becomes
		/// "{{x}}__({0}).pdf" and formats to "{x}__(2).pdf".
		/// </summary>
		private static string EscapeFormatBraces(string text)
		{
			return text.Replace("{", "{{").Replace("}", "}}");
		}

		/// <summary>
		/// Every destination successor receives the same content array. FileName is overwritten
		/// only when a name was resolved. Each destination gets its own cloneList result, or an
		/// empty list when no container resolved any values.
		/// </summary>
		private NextPlanStep BuildSuccess(byte[] fileContent, string fileName, bool completedWithWarnings)
		{
			List<PlanNode> nextNodes = new List<PlanNode>();
			foreach (var destinationNode in Successors.OfType<DestinationPublishingPlanNode>())
			{
				destinationNode.FileContent = fileContent;
				if (fileName != null) destinationNode.FileName = fileName;
				destinationNode.ResolvedVariableValues = _resolvedVariableValues == null ? new List<VariableBag>() : VariableBag.cloneList(_resolvedVariableValues);
				destinationNode.CompletedWithWarnings = completedWithWarnings;
				nextNodes.Add(destinationNode);
			}
			return new ExecuteNextStep { NodesToExecute = nextNodes };
		}

		/// <summary>
		/// Every failure successor receives the same exception. With no such successors, the
		/// returned step carries an empty node list.
		/// </summary>
		private NextPlanStep BuildFailure(Exception exception)
		{
			List<PlanNode> nextNodes = new List<PlanNode>();
			foreach (var node in Successors.OfType<ReportFailurePlanNode>())
			{
				node.GenerationException = exception;
				nextNodes.Add(node);
			}
			return new ExecuteNextStep {
				NodesToExecute = nextNodes
			};
		}

		/// <summary>
		/// Both the response type and a pending request id must match. After ApplyResponse removes
		/// an id in cycle mode, a repeated response with that id is no longer accepted.
		/// </summary>
		public override bool Accepts(IContentNodeResponse response)
		{
			if (!(response is FailureContentNodeResponse || response is ArtifactGenerationResponse))
			{
				return false;
			}

			lock (_requestIds) return _requestIds.Any(id => id == response.RequestId);
		}
	}
}
