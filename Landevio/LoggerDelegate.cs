namespace Landevio
{
	/// <summary>
	/// The logger ConfigType.Save reports to: a severity and a finished message.
	/// </summary>
	public delegate void LoggerDelegate(MajorEnum status, string message);
}
