using System;
using System.Collections.Generic;
using System.Text;

public static class ConsoleUtilities
{
	public static string[] SplitArgs(string command)
	{
		int num = command.IndexOf('"');
		if (num < 0)
		{
			return command.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}
		List<string> list = new List<string>();
		bool flag = false;
		list.AddRange(command.Substring(0, num).Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = num; i < command.Length; i++)
		{
			if (command[i] == '"')
			{
				if (flag)
				{
					int num2 = i - num;
					if (num2 > 0)
					{
						list.Add(command.Substring(num, num2).Trim());
					}
					flag = false;
				}
				else
				{
					num = i + 1;
					flag = true;
				}
				continue;
			}
			if (!flag)
			{
				if (command[i] == ' ')
				{
					if (stringBuilder.Length > 0)
					{
						list.Add(stringBuilder.ToString().Trim());
					}
					stringBuilder.Length = 0;
					continue;
				}
				stringBuilder.Append(command[i]);
			}
		}
		if (stringBuilder.Length > 0)
		{
			list.Add(stringBuilder.ToString().Trim());
		}
		return list.ToArray();
	}
}
