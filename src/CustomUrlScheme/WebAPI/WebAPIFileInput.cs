/*
 * Pairs a local file path with the name to show for it; both are fixed when it is built.
 */
namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public class WebAPIFileInput
    {
        public string Path
        {
            get; private set;
        }

        public string Name
        {
            get; private set;
        }

        public WebAPIFileInput(string path, string name)
        {
            Path = path;
            Name = name;
        }
    }
}
