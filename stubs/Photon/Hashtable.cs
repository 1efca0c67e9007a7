// Stand-in for Photon PUN classic (ExitGames.Client.Photon, from the Photon client library): plain
// in-process types; nothing leaves the machine.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Photon's Hashtable: a Dictionary of object keys and values whose indexer gives null for a
    /// missing key.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public Hashtable(IDictionary<object, object> original) : base(original) { }

        public new object this[object key] {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", this.Select(pair => pair.Key + "=" + pair.Value)) + "}";
        }
    }

    /// <summary>The answer of the server to an operation.</summary>
    public class OperationResponse
    {
    }
}
