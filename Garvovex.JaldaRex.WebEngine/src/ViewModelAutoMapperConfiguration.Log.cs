/*
 * Gives the mapping configuration one static logger named after its type.
 */
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.WebEngine
{
    public partial class ViewModelAutoMapperConfiguration
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(ViewModelAutoMapperConfiguration));
    }
}
