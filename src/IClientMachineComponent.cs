/// <summary>
/// Client machine component that receives powered state and machine messages with an optional
/// parameter.
/// </summary>
public interface IClientMachineComponent
{
    void SetPowered( bool powered );
    void SendMachineMessage( EMachineMessage message, object param = null );
}
