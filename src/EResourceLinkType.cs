/// <summary>
/// Resource link kinds: item, liquid or electricity.
/// </summary>
public enum EResourceLinkType
{
    Item = 0,
    Liquid = 1,
    Electricity = 2,
}
