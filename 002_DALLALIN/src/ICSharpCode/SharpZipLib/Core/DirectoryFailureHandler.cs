namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// The kind of method called when a directory scan fails.
	/// </summary>
	public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);
}
