/*
 * Collects installed-program entries from the Windows registry uninstall keys, two under
 * LocalMachine and one under CurrentUser. Read uses reflection to find the model properties marked
 * SystemInfoProperty, then calls ReadApps once for each key that opens. ReadApps copies each
 * same-named registry value into those properties as a string. Read then tags each batch with a
 * scope label and keeps one entry per DisplayName. The overload taking patterns runs the full Read
 * and then narrows the result by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Reflection;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Registry;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth;

public class InstalledAppsReader : IAppsReader, ISystemInfoReader<List<InstalledAppInfoModel>>
{
    /// <summary>
    /// Reads every subkey of rk as one app, returning only the entries that open, lack a
    /// SystemComponent value and read without throwing.
    /// </summary>
    private List<InstalledAppInfoModel> ReadApps(RegistryKey rk, IEnumerable<PropertyInfo> properties)
    {
        var installedApps = new List<InstalledAppInfoModel>();

        foreach (var subkeyName in rk.GetSubKeyNames())
        {
            // The using declaration disposes the subkey at the end of each pass, including the
            // passes that leave through continue.
            using var installedAppProductKey = rk.OpenSubKey(subkeyName);
            // Guid starts as the subkey name. Guid is itself marked, so a registry value named
            // Guid would overwrite it below.
            var app = new InstalledAppInfoModel
            {
                Guid = subkeyName
            };

            try
            {
                if (installedAppProductKey == null)
                {
                    continue;
                }

                // Entries that carry a SystemComponent value are skipped; entries without it are
                // kept.
                if (installedAppProductKey.GetValue("SystemComponent") != null)
                {
                    continue;
                }

                foreach (var property in properties)
                {
                    var value = installedAppProductKey.GetValue(property.Name);
                    if (value == null)
                    {
                        continue;
                    }

                    property.SetValue(app, value.ToString());
                }
            }
            catch (Exception e)
            {
                continue;
            }

            // Reached only when the key opened, lacked SystemComponent and read without error.
            installedApps.Add(app);
        }

        return installedApps;
    }

    public List<InstalledAppInfoModel> Read()
    {
        var props = typeof(InstalledAppInfoModel).GetProperties();
        var systemInfoProperties = new List<string>();

        foreach (var prop in props)
        {
            if (Attribute.IsDefined(prop, typeof(SystemInfoPropertyAttribute)))
            {
                systemInfoProperties.Add(prop.Name);
            }
        }

        // Scope has no marker, so it is never read from the registry and only receives the labels
        // set in Read.
        var filteredProperties = props.Where(x => systemInfoProperties.Contains(x.Name));

        var installedApps = new List<InstalledAppInfoModel>();
        using (var key = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryPaths.UninstallAppsPath64))
        {
            if (key != null)
            {
                var apps64 = ReadApps(key, filteredProperties);
                apps64.ForEach(x => x.Scope = "LocalMachine64");
                installedApps.AddRange(apps64);
            }
        }

        using (var key = global::Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryPaths.UninstallAppsPath32))
        {
            if (key != null)
            {
                var apps32 = ReadApps(key, filteredProperties);
                apps32.ForEach(x => x.Scope = "LocalMachine32");
                installedApps.AddRange(apps32);
            }
        }

        // The CurrentUser hive is opened with the same path constant as the first LocalMachine
        // read.
        using (var key = global::Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPaths.UninstallAppsPath64))
        {
            if (key != null)
            {
                var apps = ReadApps(key, filteredProperties);
                apps.ForEach(x => x.Scope = "CurrentUser");
                installedApps.AddRange(apps);
            }
        }

        // GroupBy keeps groups in order of first appearance, so First favours LocalMachine64, then
        // LocalMachine32, then CurrentUser. All entries with a null DisplayName fall into one
        // group, and only one of them survives.
        return installedApps
            .GroupBy(x => x.DisplayName)
            .Select(x => x.First())
            .ToList();
    }

    /// <summary>
    /// An empty pattern list returns everything. Otherwise the test is a lowercase substring match,
    /// so pattern "EDITOR" keeps "Sample Editor 2", and entries without a DisplayName are dropped.
    /// </summary>
    public List<InstalledAppInfoModel> Read(List<string> applicationPatterns)
    {
        var apps = Read();

        if (applicationPatterns.Any())
        {
            apps = apps.Where(x =>
                applicationPatterns.Any(y =>
                    x.DisplayName != null &&
                    x.DisplayName.ToLower().Contains(y.ToLower()))).ToList();
        }

        return apps;
    }
}
