using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Reuses one StringBuilder across URLs; SetBaseURL must be called first for each new URL.
/// </summary>
public class UrlBuilder
{
	private readonly StringBuilder _stringBuilder;
	private bool _hasQuery;

	public UrlBuilder()
	{
		_stringBuilder = new StringBuilder();
	}

	public UrlBuilder SetBaseURL(string baseUrl)
	{
		// Clearing the length and the query flag lets the next parameter start with '?' again.
		_stringBuilder.Length = 0;
		_hasQuery = false;
		_stringBuilder.Append(baseUrl);

		return this;
	}

	///<summary> Escapes the value in the string using WWW.EscapeURL </summary>
	///<param name="key"> The query parameter name </param>
	///<param name="value"> The query parameter value. </param>
	public UrlBuilder AddQueryParam(string key, string value)
	{
		EnsureQuery();

		_stringBuilder.Append(WWW.EscapeURL(key));
		_stringBuilder.Append('=');
		_stringBuilder.Append(WWW.EscapeURL(value));

		return this;
	}

	///<summary> For performacne and simplcity the value is not escaped in the string </summary>
	///<param name="key"> The query parameter name </param>
	///<param name="value"> The query parameter value. </param>
	public UrlBuilder AddQueryParam(string key, object value)
	{
		// Values rely on their ToString, so only types whose text is URL-safe, such as Guid or
		// int, belong here.
		EnsureQuery();

		_stringBuilder.Append(WWW.EscapeURL(key));
		_stringBuilder.Append('=');
		_stringBuilder.Append(value);

		return this;
	}

	/// <summary>
	/// The first parameter is prefixed with '?' and every later one with '&amp;'.
	/// </summary>
	private void EnsureQuery()
	{
		if (!_hasQuery)
		{
			_stringBuilder.Append('?');
			_hasQuery = true;
		}
		else
		{
			_stringBuilder.Append('&');
		}
	}

	public override string ToString()
	{
		return _stringBuilder.ToString();
	}
}
