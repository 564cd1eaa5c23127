/*
 * Answers three questions the web layer asks about repository data: which output format names a
 * report can produce, sorted; which template file extensions a report type accepts; and whether a
 * data connection applies user session access. The constructor stores a lazily built mapper, a
 * string cipher and connection utilities. The format list comes from the report type service, and
 * the extension list is fixed per report type. The session access check reads the connection's
 * navigator, type and authentication strings, and only then the flag on the matching connection
 * object.
 */
using AutoMapper;
using NodaTime;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Utils;
using Engine.Navigator.IxroRa;
using Engine.Navigator.SelneTro;
using Garvovex.JaldaRex.Repo.Model;
using Repo = Garvovex.JaldaRex.Repo.Model;
using RepoModel = Garvovex.JaldaRex.Repo.Model;
using RepoService = Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Common;
using System;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using System.Linq;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        private readonly Lazy<IMapper> _lazyMapper;
        // The mapper is built from the configuration on first use, after Configure has filled it.
        private IMapper _mapper => _lazyMapper.Value;
        private readonly IStringCipher _stringCipher;
        private readonly ConnectionUtils _connectionUtils;

        /// <summary>
        /// Only stores the injected dependencies; the Lazy is not evaluated here, so building the
        /// mapper waits until the first read of _mapper.
        /// </summary>
        public ViewModelAutoMapperConfiguration(Lazy<IMapper> mapper, IStringCipher stringCipher, ConnectionUtils connectionUtils)
        {
            _lazyMapper = mapper;
            _stringCipher = stringCipher;
            _connectionUtils = connectionUtils;
        }

        public List<string> OutputFormatsFor(RepoModel.Report i)
        {
            // A report with no IxroRaEntity passes a null entity type, so the formats depend
            // on the report type alone.
            var entityType = i.IxroRaEntity == null ? null : i.IxroRaEntity.ObjectType;

            // The service returns format values keyed on report type and entity type, and ToString
            // turns each one into its name.
            var formats = RepoService.ReportTypeService.GetSupportedOutputFormats(i.ReportTypeId, entityType).Select(o => o.ToString()).ToList();

            // The service's order does not carry through, because List.Sort with the default
            // string comparer puts the names in alphabetical order.
            formats.Sort();

            return formats;
        }

        public List<string> SupportedTemplateExtensionsFor(RepoModel.TemplateFile i)
        {
            // A report type with no case below skips the switch, so the caller gets an empty list
            // rather than null.
            var supportedOutputExtension = new List<string>();

            switch (i.Type)
            {
                case ReportTypeId.Qvw:
                    // Extensions are added in the order written, so the caller sees them in that
                    // order, each with its leading dot.
                    supportedOutputExtension.Add(TemplateFormat.QvLayout.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.QvwTemplate.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.QubeView.ToFileExtensionWithDot());
                    break;
                case ReportTypeId.Excel:
                    supportedOutputExtension.Add(TemplateFormat.XlsxTemplate.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.XlsmTemplate.ToFileExtensionWithDot());
                    break;
                case ReportTypeId.WordEngine:
                    supportedOutputExtension.Add(TemplateFormat.DocxTemplate.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.DotxTemplate.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.DotmTemplate.ToFileExtensionWithDot());
                    break;
                case ReportTypeId.Pivot:
                    supportedOutputExtension.Add(TemplateFormat.PrintTable.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.PtpTemplate.ToFileExtensionWithDot());
                    supportedOutputExtension.Add(TemplateFormat.PivotTemplate.ToFileExtensionWithDot());
                    break;
                case ReportTypeId.JaldaRex:
                    supportedOutputExtension.Add(TemplateFormat.QvdTemplate.ToFileExtensionWithDot());
                    break;
            }

            return supportedOutputExtension;
        }

        private bool GetApplyUserSessionAccess(Model.DataConnection cn)
        {
            // A null or empty navigator returns false before any nested connection object is read.
            if (string.IsNullOrEmpty(cn.Navigator))
            {
                return false;
            }

            // The navigator name is matched case-insensitively, so "SelneTro" and "selnetro"
            // both take the Sense connection's flag directly, with no authentication check.
            if (string.Compare(cn.Navigator, "selnetro", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return cn.SelneTroConnection.ApplyUserSessionAccess;
            }

            IxroRaConnectionType cnType;
            // The TryParse result is not checked, so a Type string that fails to parse leaves
            // cnType at the enum's default value, and the switch then handles it as that value.
            Enum.TryParse(cn.Type, true, out cnType);
            IxroRaAutheticationType authType;
            switch (cnType)
            {
                case IxroRaConnectionType.Server:
                    // Access applies only when HasAuthentication parses, ignoring case, to Setting
                    // and the server flag is set. For example, "setting" with the flag true gives
                    // true, and "setting" with the flag false gives false.
                    Enum.TryParse(cn.IxroRaServerConnection.HasAuthentication, true, out authType);
                    return authType == IxroRaAutheticationType.Setting && cn.IxroRaServerConnection.ApplyUserSessionAccess;
                case IxroRaConnectionType.Cluster:
                    Enum.TryParse(cn.IxroRaClusterConnection.HasAuthentication, true, out authType);
                    return authType == IxroRaAutheticationType.Setting && cn.IxroRaClusterConnection.ApplyUserSessionAccess;
                // Any connection type other than Server or Cluster gets no user session access.
                default:
                    return false;
            }
        }
    }
}
