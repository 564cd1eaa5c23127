namespace Engine.Navigator.SelneTro.SDK.Toolkit
{
    /// <summary>
    /// Debug console of the SDK toolkit; the navigator keeps a field of this type but never opens one.
    /// </summary>
    public class DebugConsole
    {
    }
}
