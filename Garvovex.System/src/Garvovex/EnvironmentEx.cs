/*
 * Reports .NET Framework versions found in the registry, a version number more precise than
 * Environment.Version, and the total physical memory. GetInstalledFrameworkVersions reads the
 * setup keys under HKLM, TrueVersion picks from that list once and caches it, and
 * GetTotalMemoryBytes asks GlobalMemoryStatusEx.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

using Garvovex.Linq;
using Garvovex.Windows.Win32;
using Garvovex.Windows.Win32.SafeHandles;

namespace Garvovex
{
    public static class EnvironmentEx
    {
        public static System.Collections.Generic.IEnumerable<Version> GetInstalledFrameworkVersions()
        {
            // A key counts only when its Install value reads as 1 and its Version value parses; a
            // missing Install defaults to empty, so such keys give null.
            Func<RegistryKey, Version> readVersion = registryKey =>
            {
                if(registryKey.GetValue("Install", "").ToString() != "1")
                {
                    return null;
                }
                var version = registryKey.GetValue("Version") as string;
                Version ver;
                if (version == null || !Version.TryParse(version, out ver))
                {
                    return null;
                }
                return ver;
            };

            using (var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                if(ndpKey == null)
                {
                    // Without the setup key the runtime's own version is the only entry.
                    return new[] { Environment.Version };
                }
                return ndpKey.GetSubKeyNames()
                    .SelectMany(versionKeyName =>
                    {
                        // Only subkeys whose names start with v are read; a key with no usable
                        // version of its own is searched one level down, yielding each valid
                        // version found there.
                        if (!versionKeyName.StartsWith("v"))
                        {
                            return new Version[0];
                        }
                        using (var versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {
                            if(versionKey == null)
                            {
                                return new Version[0];
                            }
                            var v = readVersion(versionKey);
                            if(v != null)
                            {
                                return new[] { v };
                            }
                            var subKeyNames = versionKey.GetSubKeyNames();
                            // The ToArray calls force every read while versionKey and ndpKey are
                            // still open; a lazy sequence would run after the using blocks had
                            // disposed them.
                            return subKeyNames.Select(subKeyName =>
                            {
                                using (var subKey = versionKey.OpenSubKey(subKeyName))
                                {
                                    return readVersion(subKey);
                                }
                            })
                            .Where(subKeyVersion => subKeyVersion != null)
                            .ToArray();
                        }
                    })
                    .Distinct()
                    .OrderBy(version => version)
                    .ToArray();
            }
        }

        private static readonly Lazy<Version> TrueVersionLazy = new Lazy<Version>(() =>
        {
            var envVersion = Environment.Version;
            // Keeps installed versions sharing the runtime's major number and takes the highest,
            // or the runtime's version when none match; for example, major M with M.5 and M.7
            // listed gives M.7. PublicationOnly lets racing first callers each compute, keeping
            // one result.
            return GetInstalledFrameworkVersions().Where(version => envVersion.Major == version.Major).DefaultIfEmpty(envVersion).Max();
        }, LazyThreadSafetyMode.PublicationOnly);

        public static Version TrueVersion
        {
            get
            {
                return TrueVersionLazy.Value;
            }
        }

        public static UInt64 GetTotalMemoryBytes()
        {
            MEMORYSTATUSEX memStatus;
            memStatus = new MEMORYSTATUSEX();
            memStatus.Init();
            // On failure the last Win32 error is thrown; the result is total physical memory in
            // bytes.
            if (!NativeMethods.GlobalMemoryStatusEx(ref memStatus))
            {
                throw new Win32Exception();
            }
            return memStatus.ullTotalPhys;
        }
    }
}
