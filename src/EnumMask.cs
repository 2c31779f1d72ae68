/*
 * Base for bit masks over an enum T held in one int. Subclasses decide which enum values a mask
 * admits, and GetLabel turns the mask into display text by asking SatisfiedBy about every value of
 * T.
 */
using System;
using System.Text;

[GenericField]
[SDKScript(Full = true)]
[Serializable]
public abstract class EnumMask<T> : IEnumMask where T : struct
{
    public int Value;

    public abstract bool SatisfiedBy(T enumVal);

    public static EnumMask<T> DrawGUI(string label, EnumMask<T> mask)
    {
        return mask;
    }

    public string GetLabel()
    {
        // The two sentinel values return before any enumeration. Any other value builds a
        // '|'-joined list of the admitted names, so admitted values A and C give "A|C".
        if (Value == 0)
        {
            return "Everything";
        }
        if (Value == -1)
        {
            return "Nothing";
        }

        Array vals = Enum.GetValues(typeof(T));
        StringBuilder builder = new StringBuilder();

        int vCount = 0;

        foreach (Enum val in vals)
        {
            // The cast goes through object because a struct-constrained T cannot be cast directly
            // from Enum.
            if (SatisfiedBy((T) (object) val))
            {
                if (vCount > 0)
                {
                    builder.Append('|');
                }

                builder.Append(string.Format("{0}", val));
                vCount++;
            }
        }
        return builder.ToString();
    }

    public object DrawGUI(string label, object obj)
    {
        // Non-generic entry for callers that hold the mask as object; an argument of another type
        // reaches the generic overload as null through the as cast.
        return DrawGUI(label, obj as EnumMask<T>);
    }
}
