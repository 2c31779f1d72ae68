/*
 * Integer cell coordinates, laid out sequentially with default packing. The cells can be added
 * component by component, and ToString prints them as "(x,y,z)", for example "(1,-2,3)".
 */
using System.Runtime.InteropServices;

[SDKScript(Full = true)]
[StructLayout(LayoutKind.Sequential, Pack = 0)]
public struct StructureCell
{
    public int x;
    public int y;
    public int z;

    /// <summary>
    /// Each long is cast to int without a check, so values beyond the int range keep only their low
    /// 32 bits.
    /// </summary>
    public StructureCell(long x, long y, long z)
    {
        this.x = (int)x;
        this.y = (int)y;
        this.z = (int)z;
    }

    public StructureCell(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static StructureCell operator +(StructureCell first, StructureCell other)
    {
        return new StructureCell(first.x + other.x, first.y + other.y, first.z + other.z);
    }

    public override string ToString()
    {
        return "(" + x + "," + y + "," + z + ")";
    }
}
