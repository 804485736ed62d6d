using System.Collections.Specialized;
using System.Runtime.InteropServices;

/// <summary>
/// A message's headers by name. Add and Get come from NameValueCollection.
/// </summary>
[ComVisible(true)]
public class HeaderCollection : NameValueCollection
{
}
