/*
 * Splits a console command line into arguments on spaces, keeping text in double quotes as one
 * trimmed argument.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class ConsoleUtilities
{
	public static string[] SplitArgs(string command)
	{
		// With no quote at all, a plain split on spaces is enough.
		int quoteStart = command.IndexOf('"');
		if (quoteStart < 0)
		{
			return command.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}
		List<string> args = new List<string>();
		bool inQuotes = false;
		args.AddRange(command.Substring(0, quoteStart).Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		StringBuilder stringBuilder = new StringBuilder();
		// Example: say "hello world" now. The prefix gives say, the quotes at 4 and 16 give the 11
		// characters hello world, and the tail gives now.
		for (int i = quoteStart; i < command.Length; i++)
		{
			if (command[i] == '"')
			{
				if (inQuotes)
				{
					int quotedLength = i - quoteStart;
					// Empty quotes add nothing, and text after an unmatched opening quote is never
					// added.
					if (quotedLength > 0)
					{
						args.Add(command.Substring(quoteStart, quotedLength).Trim());
					}
					inQuotes = false;
				}
				else
				{
					quoteStart = i + 1;
					inQuotes = true;
				}
				continue;
			}
			if (!inQuotes)
			{
				if (command[i] == ' ')
				{
					if (stringBuilder.Length > 0)
					{
						args.Add(stringBuilder.ToString().Trim());
					}
					stringBuilder.Length = 0;
					continue;
				}
				stringBuilder.Append(command[i]);
			}
		}
		if (stringBuilder.Length > 0)
		{
			args.Add(stringBuilder.ToString().Trim());
		}
		return args.ToArray();
	}
}
