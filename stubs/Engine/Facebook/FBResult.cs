// Stands in for the Facebook SDK 6 FBResult: the text (JSON) or error a Facebook call answers with.
public class FBResult
{
	private readonly string _text;
	private readonly string _error;

	internal FBResult(string text, string error)
	{
		_text = text;
		_error = error;
	}

	public string Text
	{
		get { return _text; }
	}

	public string Error
	{
		get { return _error; }
	}
}
