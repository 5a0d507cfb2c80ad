// Stand-in for the document database client's JSON object, used for attachment metadata.
// Newtonsoft.Json's JObject does the work.
using Newtonsoft.Json.Linq;

namespace Raven.Json.Linq
{
    public class RavenJObject : JObject
    {
    }
}
