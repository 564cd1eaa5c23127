using System;
using System.IO;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing
{
    /// <summary>
    /// A service that composes report files for report production requests.
    /// </summary>
    public interface ICompositionService
    {
        Task Compose(IReportProductionRequest reportRequest);
    }

    /// <summary>
    /// A report production request carries the template, its resolved content and the output settings.
    /// </summary>
    public partial interface IReportProductionRequest : IContentNodeRequest
    {
        Template Template { get; }

        ContentTree ContentTree { get; }

        OutputSettings OutputSettings { get; }
    }
}

namespace Garvovex.Printing.Producer
{
    /// <summary>
    /// Picks the composer registered for the type of the template's root node, composes into the
    /// stream that the subclass opens, then hands the stream and the result back to the subclass.
    /// </summary>
    public abstract class BaseCompositionService : ICompositionService
    {
        private readonly IIndex<Type, IComposer> _producerMap;

        protected BaseCompositionService(IIndex<Type, IComposer> producerMap)
        {
            if (producerMap == null)
                throw new ArgumentNullException(nameof(producerMap));
            _producerMap = producerMap;
        }

        public Task Compose(IReportProductionRequest reportRequest)
        {
            return Task.Run(() =>
            {
                var rootType = reportRequest.Template.Tree.Root.GetType();
                IComposer composer;
                if (!_producerMap.TryGetValue(rootType, out composer))
                    throw new InvalidOperationException($"No composer is registered for template root {rootType.Name}");

                using (var stream = CreateOutputStream(reportRequest))
                {
                    var compositionMeta = composer.Compose(stream, reportRequest.Template, reportRequest.ContentTree, reportRequest.OutputSettings);
                    AfterCompose(stream, reportRequest, compositionMeta);
                }
            });
        }

        protected abstract Stream CreateOutputStream(IReportProductionRequest reportRequest);

        protected abstract void AfterCompose(Stream stream, IReportProductionRequest reportRequest, CompositionMeta compositionMeta);

        protected abstract void OnCompositionError(IReportProductionRequest reportRequest, Exception exception);
    }
}
