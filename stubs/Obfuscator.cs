// Stand-in for the obfuscator's routine that the generated designers call for their hidden
// resource keys. It decodes nothing: it gives back the number as text, so the hidden resources
// find no entry (null) and the code around them still runs.
using System.Globalization;

namespace A
{
    public static class cdf737f97909ca679823dea3805220f8d
    {
        public static string c08f9929d101551add6612a6850e54c32(int key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }
}
