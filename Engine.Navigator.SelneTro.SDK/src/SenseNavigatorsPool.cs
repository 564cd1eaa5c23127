/*
 * A thread-safe bag of navigators. It sets MustReconnectApp on every navigator whose app
 * connection string has a given app id.
 */
using System.Collections.Concurrent;

using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using System.Collections.Generic;

namespace Engine.Navigator.SelneTro.SDK
{
    internal class SenseNavigatorsPool : ConcurrentBag<SenseNavigator>
    {
        public void SetMustReconnectApp(string AppId)
        {
            var navigators = GetNavigatorsConnectedToApp(AppId);

            foreach (var nav in navigators)
            {
                nav.MustReconnectApp = true;
            }
        }

        private List<SenseNavigator> GetNavigatorsConnectedToApp(string AppId)
        {
            // The bag is enumerated as a snapshot, and ToList fixes the set before any flag is
            // set. AppId matching is case-sensitive.
            return this.Where(nav => nav.GetSenseApp().GetConnectionString().AppId == AppId).ToList();
        }
    }
}
