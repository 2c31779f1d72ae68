// Stand-in for MiniJSON (small JSON helper): Serialize/Deserialize hand on to Newtonsoft.Json; Deserialize answers
// Dictionary<string,object>, List<object>, string, long, double, bool or null, as MiniJSON does.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					return ToPlain(JToken.ReadFrom(reader));
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// For objects other than dictionaries, lists, strings, numbers, bools and null, Newtonsoft
		/// writes their public fields and properties, where MiniJSON writes their ToString() as a
		/// JSON string.
		/// </summary>
		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		private static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in ((JObject)token).Properties()) dict[p.Name] = ToPlain(p.Value);
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token) list.Add(ToPlain(item));
					return list;
				case JTokenType.Integer:
					var v = ((JValue)token).Value;
					return v is long ? v : (object)(double)token;
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return (string)token;
			}
		}
	}
}
