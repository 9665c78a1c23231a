/// <summary>
/// A structured message body, sent through BinarySerializer.
/// </summary>
public interface IMultiplayMessageBodyType
{
}
