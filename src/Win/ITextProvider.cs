/*
 * Contract for a source that returns a text string on request.
 */
namespace C1.Win
{
	internal interface ITextProvider
	{
		string GetText();
	}
}
