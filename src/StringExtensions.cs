/*
 * String helpers for case, escaped newlines, tolerant formatting, file names, relative paths and
 * case-insensitive replacement. Each returns a new string, since strings are immutable.
 */
using System.IO;

using JetBrains.Annotations;

using UnityEngine;

using Object = UnityEngine.Object;

[SDKScript( Full = true )]
public static class StringExtensions
{
    [NotNull]
    public static string LowerFirstChar([NotNull] this string s)
    {
        // Indexing s[0] throws on an empty string.
        var c = char.ToLower( s[0] );

        return c + s.Substring( 1 );
    }

    [NotNull]
    public static string DestripNewlines([NotNull] this string s)
    {
        // Turns the two characters backslash and n, as written in text data, into real newlines.
        return s.Replace( @"\n", "\n" );
    }

    [NotNull]
    [StringFormatMethod( "line" )]
    public static string SafeFormat([NotNull] this string line, params object[] args)
    {
        // Any formatting error, such as a placeholder index with no matching argument, returns the
        // template unchanged.
        try
        {
            return string.Format( line, args );
        }
        catch
        {
            return line;
        }
    }

    public static string CleanFileName([NotNull] this string filename)
    {
        var badchars = Path.GetInvalidFileNameChars();

        foreach ( var c in badchars )
        {
            filename = filename.Replace( c, '_' );
        }

        return filename;
    }

    public static string GetRelativeFilePath([NotNull] this string path, [NotNull] string relativeTo) {
        if ( !path.Contains( relativeTo ) ) {
            Debug.LogError( path + " does not contain " + relativeTo );

            return null;
        }

        // The result starts at the first match of relativeTo and keeps it: "a/Assets/b.png"
        // relative to "Assets" gives "Assets/b.png".
        return path.Substring( path.IndexOf( relativeTo ) );
    }

    // Ordinal case insensitivity
    // https://stackoverflow.com/questions/444798/case-insensitive-containsstring
    public static string ReplaceCaseInsensitive([NotNull] this string s, [NotNull] string oldValue, [NotNull] string newValue)
    {
        // An empty oldValue would match at every index forever, so the string is returned as is.
        if ( oldValue.Length == 0 )
        {
            return s;
        }

        var startIndex = 0;
        for (;;)
        {
            var lower = s.ToLower();
            var lowerFind = oldValue.ToLower();

            var idx = lower.IndexOf( lowerFind, startIndex, System.StringComparison.OrdinalIgnoreCase );
            if ( idx < 0 )
            {
                return s;
            }

            s = s.Remove( idx, oldValue.Length );
            s = s.Insert( idx, newValue );
            // Searching resumes after the inserted text, so a newValue that contains oldValue is
            // not replaced again and the loop ends.
            startIndex = idx + newValue.Length;
        }
    }
}
