namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// The kind of method called when a file scan fails.
	/// </summary>
	public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);
}
