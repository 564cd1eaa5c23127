/*
 * Each call builds a new SenseNavigator from the given connection string and a fresh
 * RenderingManager from the injected delegate. Nothing is cached, so callers never share a
 * navigator or a rendering manager.
 */
using Engine.Navigator.SelneTro.SDK.Rendering;
using Garvovex.JaldaRex.Common.Utils;
using System;
using System.Collections.Concurrent;

namespace Engine.Navigator.SelneTro.SDK
{
    public class SenseNavigatorFactory : ISenseNavigatorFactory
    {
        private readonly Func<RenderingManager> _renderingManagerFactory;
        private SelneTroConnectionString _connectionString;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SenseNavigatorFactory));

        public SenseNavigatorFactory(Func<RenderingManager> renderingManagerFactory)
        {
            _renderingManagerFactory = renderingManagerFactory;
        }

        public ISenseNavigator GetSenseNavigator(SelneTroConnectionString connectionString)
        {
            // The lock object is static, so construction is serialized across every factory
            // instance.
            lock (_sdkLoaderlock)
            {
                return new SenseNavigator(connectionString, _renderingManagerFactory());
            }
        }

        private static object _sdkLoaderlock = new object();
    }
}
