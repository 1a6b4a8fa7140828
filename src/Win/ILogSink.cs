/*
 * Contract for a receiver of log message strings.
 */
namespace C1.Win
{
	internal interface ILogSink
	{
		void Log(string message);
	}
}
