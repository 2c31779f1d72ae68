/// <summary>
/// View perspective, either first person or third person.
/// </summary>
public enum EPerspective
{
    FirstPerson = 0,
    ThirdPerson = 1,
}
