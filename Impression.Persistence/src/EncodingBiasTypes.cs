namespace Impression.Persistence
{
	/// <summary>
	/// Code page that encoded properties are written in; text the chosen code page cannot hold is written as UTF-8.
	/// </summary>
	public enum EncodingBiasTypes
	{
		Ascii,
		CodePage1252,
		CodePageDefault
	}
}
