/*
 * Tree of localization term paths: each node maps a path segment to a child node and lists the
 * leaf names ending at that node. AddFormatted creates nodes along a slash-separated path, Flatten
 * writes the tree back as path strings, Merge grafts another tree in, and ContainsTerm walks one
 * segment per level.
 */
using System;
using System.Linq;
using System.Collections.Generic;

[Serializable]
public class TermCollection : CompositionDictionary<string, TermCollection>
{
	readonly static string[] KeySplitSprings = { "/" };

	public List<string> Terms = new List<string>();

	public TermCollection(List<string> termsFlat)
	{
		for (int i = 0; i < termsFlat.Count; i++) 
		{
			var t = termsFlat[i];
			AddFormatted(t);
		}
	}

	public TermCollection()
	{
	}

	public override void Clear()
	{
		base.Clear();
		Terms.Clear();
	}

	public override int Count
	{
		get
		{
			// Counts leaves in the whole subtree: "UI/Ok" and "UI/Menu/Back" give 0 at the root
			// plus 2 under UI.
			return Terms.Count + this.WorkingDictionary.Sum(pair => pair.Value.Count);
		}
	}

	public void AddFormatted(string formattedTerm)
	{
		// Empty segments are dropped, so "/a//b" files b under a, and a path made only of slashes
		// adds nothing.
		var segs = formattedTerm.Split(KeySplitSprings, StringSplitOptions.RemoveEmptyEntries);

		var cur = this;
		for (int i = 0; i < segs.Length; i++)
		{
			var seg = segs[i];

			// This is the last segment, so this should be terms
			if (i == segs.Length - 1)
			{
				cur.Terms.Add(seg);
			}
			else
			{
				TermCollection next;
				if (!cur.TryGetValue(seg, out next) || next == null)
				{
					next = new TermCollection();
					cur[seg] = next;
				}
				cur = next;
			}
		}
	}

	public void Merge(TermCollection termCollection)
	{
		if (termCollection == null) 
		{
			return;
		}

		// Leaf names are appended as they are, so a term present in both trees appears twice.
		Terms.AddRange(termCollection.Terms);

		foreach (var pair in termCollection)
		{
			TermCollection cur;
			if (!TryGetValue(pair.Key, out cur))
			{
				cur = new TermCollection();
				this[pair.Key] = cur;
			}
			cur.Merge(pair.Value);
		}
	}

	public bool ContainsTerm(string term)
	{
		// Check terms for exact match
		if (Terms.Contains(term))
		{
			return true;
		}

		// Now split
		var pos = term.IndexOf("/", StringComparison.Ordinal) + 1;

		// No slash, or a slash as the last character, leaves no deeper segment to search.
		if (pos <= 0 || pos >= term.Length)
		{
			return false;
		}

		var key = term.Substring(0, pos - 1);
		term = term.Substring(pos);

		if (!ContainsKey(key))
		{
			return false;
		}

		return this[key].ContainsTerm(term);
	}

	public void Flatten(List<string> termsFlat, string lead)
	{
		foreach (string term in Terms)
		{
			termsFlat.Add(lead + '/' + term);
		}

		foreach (var subTerms in this)
		{
			string key = lead + '/' + subTerms.Key;

			if (string.IsNullOrEmpty(lead))
			{
				key = subTerms.Key;
			}

			subTerms.Value.Flatten(termsFlat, key);
		}
	}
}
