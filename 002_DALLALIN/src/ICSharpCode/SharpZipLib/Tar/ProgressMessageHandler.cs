namespace ICSharpCode.SharpZipLib.Tar
{
	/// <summary>
	/// The kind of method called when an archive is processed
	/// </summary>
	public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
