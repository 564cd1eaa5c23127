/*
 * Builds a map of variables with lowercased names from up to three sources, then expands %name%
 * references between the values; ReplaceVars applies the finished map to any text. The sources
 * load in a fixed order: system INI, then XML document, then environment INI. Because every load
 * writes into the same map, a later source overwrites an earlier value with the same name.
 * Resolution runs once in the constructor, so VarsMap and ReplaceVars always see values that have
 * already been expanded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;
using IniParser;
using IniParser.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class AppImportVariableResolver
    {
        private readonly Dictionary<string, string> _varsMap = new Dictionary<string, string>();
        /// <summary>
        /// Only these names are taken from the system INI; any other key in its section is ignored.
        /// </summary>
        private static readonly string[] SystemKeys = { "DefaultIxroRaServer" };

        public AppImportVariableResolver(XmlDocument nsqXmlDoc, string systemIniFilePath, string environmentIniFilePath)
        {
            // A null path or a missing file just skips that source.
            if (systemIniFilePath != null && File.Exists(systemIniFilePath))
            {
                LoadVarsFromSystemIni(systemIniFilePath);
            }
            if (nsqXmlDoc != null)
            {
                LoadVarsFromXml(nsqXmlDoc);
            }
            if (environmentIniFilePath != null && File.Exists(environmentIniFilePath))
            {
                LoadVarsFromEnvironmentIni(environmentIniFilePath);
            }
            // Runs after every load so that a value can refer to a variable that came from any
            // source.
            ResolveAllVars();
        }

        public Dictionary<string, string> VarsMap
        {
            get { return _varsMap; }
        }

        private void LoadVarsFromEnvironmentIni(string filePath)
        {
            var fileIniDataParser = new FileIniDataParser();
            var iniData = fileIniDataParser.ReadFile(filePath);
            const string sectionName = "ENVIRONMENTVARIABLE";
            var section = iniData.Sections.GetSectionData(sectionName);
            var envNames = section.Keys;
            foreach (KeyData envName in envNames)
            {
                // Empty values are skipped, so they do not erase a value loaded earlier from the
                // system INI or the XML.
                if (string.IsNullOrEmpty(envName.Value)) continue;
                _varsMap[envName.KeyName.ToLowerInvariant()] = envName.Value;
            }
        }

        private void LoadVarsFromSystemIni(string filePath)
        {
            var parser = new FileIniDataParser();
            var data = parser.ReadFile(filePath);

            const string sectionName = @"\Software\JaldaRex\Options";
            var section = data.Sections.GetSectionData(sectionName);
            // With no such section, nothing is taken from the system INI.
            if (section == null) return;

            var keys = section.Keys;
            foreach (var systemKey in SystemKeys)
            {
                if (!keys.ContainsKey(systemKey)) continue;
                _varsMap[systemKey.ToLowerInvariant()] = keys.GetKeyData(systemKey).Value;
            }
        }

        private void LoadVarsFromXml(XmlDocument nsqXmlDoc)
        {
            // Each matched element is expected to contain both a Label_ and a Value property; its
            // label becomes the name and its text becomes the value.
            var varNodes = nsqXmlDoc.SelectNodes("//property[@name='EnvironmentVariables']/class[@classname='TNSCUserEnvironmentVariable']");
            if (varNodes == null) return;
            for (var i = 0; i < varNodes.Count; i++)
            {
                var varNode = varNodes[i];
                var labelNode = varNode.SelectSingleNode("properties/property[@name='Label_']");
                var varName = labelNode.InnerText;
                var textNode = varNode.SelectSingleNode("properties/property[@name='Value']");
                var varValue = textNode.InnerText;
                _varsMap[varName.ToLowerInvariant()] = varValue;
            }
        }

        /// <summary>
        /// Substitutes %name% references until no value holding a '%' changes. With a = "%b%\x" and b = "C:",
        /// pass one gives a = "C:\x".
        /// </summary>
        private void ResolveAllVars()
        {
            bool needToContinue;
            do
            {
                needToContinue = false;
                // Changes are collected and applied after the key loop, because writing to the
                // dictionary while enumerating its Keys would throw.
                var replacements = new List<Tuple<string, string>>();
                foreach (var key in _varsMap.Keys)
                {
                    var value = _varsMap[key];
                    if (value.Contains('%'))
                    {
                        // Matches regardless of case, so a = "%A%x" counts as recursive and
                        // throws.
                        if (Regex.IsMatch(value, "%" + key + "%", RegexOptions.IgnoreCase))
                        {
                            throw new Exception(string.Format("Variable {0} has a recursive definition", key));
                        }

                        foreach (var otherKey in _varsMap.Keys)
                        {
                            if (key == otherKey) continue;
                            var otherValue = _varsMap[otherKey];
                            // Substitutes other values as they stood at the start of this pass, so
                            // chains need extra passes. With a = "%b%", b = "%c%" and c = "x",
                            // pass one gives a = "%c%" and b = "x", and pass two gives a = "x".
                            // Mutual references a = "%b%" and b = "%a%" become a = "%a%" and b =
                            // "%b%" after pass one, and pass two throws.
                            value = Regex.Replace(value, "%" + otherKey + "%", otherValue, RegexOptions.IgnoreCase);
                        }
                        replacements.Add(new Tuple<string, string>(key, value));
                        // A '%' that is left causes another pass only if this pass changed the
                        // value; a literal one or a reference to an unknown name is kept as is.
                        needToContinue |= value.Contains('%') && value != _varsMap[key];
                    }
                }
                foreach (var replacement in replacements)
                {
                    _varsMap[replacement.Item1] = replacement.Item2;
                }
            } while (needToContinue);
        }

        public string ReplaceVars(string source)
        {
            var curSql = source;
            // A single pass is enough for resolved values; each key matches %name% in any letter
            // case in the source text.
            foreach (var key in _varsMap.Keys)
            {
                var value = _varsMap[key];
                curSql = Regex.Replace(curSql, "%" + key + "%", value, RegexOptions.IgnoreCase);
            }
            return curSql;
        }
    }
}
