/*
 * Analytics options and results: log verbosity, the outcome of recording an event, and user
 * gender.
 */
namespace Analytics
{
	public enum LogLevel
	{
		None,
		CriticalOnly,
		Debug,
		All
	}
	public enum EventRecordStatus
	{
		Failed,
		Recorded,
		UniqueCountExceeded,
		ParamsCountExceeded,
		LogCountExceeded,
		LoggingDelayed
	}
	public enum UserGender
	{
		None,
		Male,
		Female
	}
}
