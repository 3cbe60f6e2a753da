namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// The kind of method called by a <see cref="FileSystemScanner"/> when a file is processed.
	/// </summary>
	public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
