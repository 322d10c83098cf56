// Stand-in for SecureBlackbox's SBRDN unit (not served by any registry): the attribute values of
// a distinguished name, read from its DER form.
using System.Collections.Generic;
using SBX509;

namespace SBRDN
{
    public class TElRelativeDistinguishedName
    {
        private readonly List<KeyValuePair<string, string>> m_Values = new List<KeyValuePair<string, string>>();

        public TElRelativeDistinguishedName(byte[] name)
        {
            Der.Read(name, 0, out _, out int start, out int length);
            foreach (var set in Der.Children(name, start, length))
            {
                foreach (var attribute in Der.Children(name, set.start, set.length))
                {
                    string oid = null;
                    foreach (var part in Der.Children(name, attribute.start, attribute.length))
                    {
                        if (oid == null)
                        {
                            oid = Der.Oid(name, part.start, part.length);
                        }
                        else
                        {
                            m_Values.Add(new KeyValuePair<string, string>(oid, Der.Text(part.tag, name, part.start, part.length)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first value of the attribute with the given OID, or null when the name has none.
        /// </summary>
        public string GetFirstStringValueByOID(string oid)
        {
            foreach (var value in m_Values)
            {
                if (value.Key == oid)
                {
                    return value.Value;
                }
            }
            return null;
        }
    }
}
