namespace LTDClient.Core.CustomUrlScheme
{
    /// <summary>
    /// A task handed over through the custom URL scheme.
    /// </summary>
    public class CUSTask
    {
    }
}
