/// <summary>
/// Message contract exposing an integer sender and a getter for its EAIIMessageType category.
/// </summary>
public interface AIIMessage
{
	int Sender { get; }

	EAIIMessageType GetMessageType();
}
