/*
 * Exception wrapping a JavaScript failure, with a flag fixed at construction telling the handler
 * whether to reload the browser tab.
 */
using System;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    public class JavaScriptException : Exception
    {
        public bool ReloadBrowserTab { get; private set; }

        public JavaScriptException(string message, Exception innerException, bool reloadBrowserTab)
            : base(message, innerException)
        {
            ReloadBrowserTab = reloadBrowserTab;
        }
    }
}
