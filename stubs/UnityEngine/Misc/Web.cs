// Stand-in for UnityEngine.WWW and WWWForm (Unity engine API): forms and URL escaping for real; no request is sent, every fetch ends at once with an error.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly StringBuilder _body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (_body.Length > 0) _body.Append('&');
			_body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
		}

		/// <summary>The fields, URL-encoded (application/x-www-form-urlencoded).</summary>
		public byte[] data { get { return Encoding.UTF8.GetBytes(_body.ToString()); } }
	}

	/// <summary>Network access is not available here: the request finishes immediately with an error and no content.</summary>
	public class WWW : CustomYieldInstruction
	{
		public WWW(string url) { this.url = url; }
		public WWW(string url, byte[] postData) : this(url) { }
		public WWW(string url, WWWForm form) : this(url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

		public string url { get; private set; }
		public string error { get { return "Network access is not available"; } }
		public string text { get { return ""; } }
		public Texture2D texture { get { return null; } }
		public override bool keepWaiting { get { return false; } }

		/// <summary>Form-style escaping: spaces become '+', other reserved bytes %XX.</summary>
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
