// Stand-in for the DynamicJson library (namespace Codeplex.Data), which no package registry here
// serves. Parse hands on to the framework's JavaScriptSerializer; a member that the JSON lacks is
// not found, so reading it throws.
using System.Collections.Generic;
using System.Dynamic;
using System.Web.Script.Serialization;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        private readonly IDictionary<string, object> members;

        private DynamicJson(IDictionary<string, object> members)
        {
            this.members = members;
        }

        public static dynamic Parse(string json)
        {
            return new DynamicJson((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json));
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return members.TryGetValue(binder.Name, out result);
        }
    }
}
