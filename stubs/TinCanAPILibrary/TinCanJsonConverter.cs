// Stand-in for the TinCan library's JSON converter: writes a statement as xAPI JSON, with
// camel-cased property names, dictionary keys (languages, extension URIs) as given, and
// unset (null) members left out.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RusticiSoftware.TinCanAPILibrary
{
    public class TinCanJsonConverter
    {
        private static readonly TinCanJsonConverter _objInstance = new TinCanJsonConverter();

        private readonly JsonSerializerSettings _objSettings;

        private TinCanJsonConverter()
        {
            _objSettings = new JsonSerializerSettings();
            _objSettings.NullValueHandling = NullValueHandling.Ignore;
            _objSettings.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
        }

        public static TinCanJsonConverter Instance
        {
            get { return _objInstance; }
        }

        public string SerializeToJSON(object objValue)
        {
            return JsonConvert.SerializeObject(objValue, _objSettings);
        }
    }
}
