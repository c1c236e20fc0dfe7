// Stands in for PUN's TypedLobby: the lobby a room is listed in (the stand-in relay has one).
public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();

	public string Name = string.Empty;
}
