/*
 * Checks a settings dictionary and reports problems into a caller-supplied error list.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISettingsValidator
    {
        void Validate(Dictionary<string, object> settings, List<string> errors);
    }
}
