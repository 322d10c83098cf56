/*
 * Plain data holder for an empty signature field: page, position, size and name, with ToString
 * showing the name and page number.
 */
namespace LTDClient.Core 
{
    public class EmptySignatureFieldInfo
    {
        public int Page;
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public string Name;

        public EmptySignatureFieldInfo() { }

        public override string ToString()
        {
            return $"{Util.StringValueOrNullStr(Name)}: page {Page}";
        }
    }
}
