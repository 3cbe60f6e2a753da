namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The compression method.  Only Stored and Deflated are supported here.
	/// </summary>
	/// <seealso cref="ZipEntry.CompressionMethod"/>
	public enum CompressionMethod : int
	{
		/// <summary>
		/// The entry is stored (no compression)
		/// </summary>
		Stored = 0,
		/// <summary>
		/// The entry is Deflated.
		/// </summary>
		Deflated = 8,
		
		/// <summary>
		/// Deflate64 compression as defined in PKZip 4.0
		/// </summary>
		Deflate64 = 9,
		
		/// <summary>
		/// The entry is BZip2 compressed.
		/// </summary>
		BZip2 = 11,
		
		/// <summary>
		/// Defined in the WinZip AES specification.  Not supported by #Zip.
		/// </summary>
		WinZipAES = 99,
	}
}
