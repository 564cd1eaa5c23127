/*
 * Internal pool contract that hands out navigators, with or without a cancellation token, and
 * takes them back through Release or ReloadToAndRelease. Both return methods take the navigator by
 * ref, which lets the pool overwrite the caller's variable.
 */
using System;
using System.Threading;

namespace Engine.Navigator.IxroRa
{
    internal interface IIxroRaPool
    {
        Version Version { get; }
        IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString, CancellationToken cancellationToken);
        IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString);
        IIxroRaConnectionStringDiagnoser GetDiagnoser();
        void Release(ref IIxroRaNavigator qvNavigator);
        void ReloadToAndRelease(ref IIxroRaNavigator qvNavigator, string saveReloadTo, bool forceSectionAccess);
    }
}
