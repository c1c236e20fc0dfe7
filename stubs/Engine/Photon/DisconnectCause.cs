// Stands in for PUN's DisconnectCause: the reason given to OnFailedToConnectToPhoton and OnConnectionFail.
public enum DisconnectCause
{
	ExceptionOnConnect,
	Exception,
	DisconnectByServer,
	TimeoutDisconnect
}
