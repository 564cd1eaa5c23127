/*
 * Reads settings as a name-to-object dictionary, either all of them or those under a prefix, and
 * saves such a dictionary. It also gets or sets a single value typed by its SettingDescriptor.
 */
using System.Collections.Generic;
using static Garvovex.JaldaRex.Repo.Settings;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISettingsService
    {
        Dictionary<string, object> GetAll();
        Dictionary<string, object> GetAll(string prefix);
        void Save(Dictionary<string, object> settings);
        T Get<T>(SettingDescriptor<T> settingDescriptor);
        void Set<T>(SettingDescriptor<T> setting, T value);
    }
}
