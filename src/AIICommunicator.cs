/// <summary>
/// Contract with two methods, one to broadcast an AIIMessage and one to receive one.
/// </summary>
public interface AIICommunicator
{
	void BroadcastMessage(AIIMessage message);

	void ReceiveMessage(AIIMessage message);
}
