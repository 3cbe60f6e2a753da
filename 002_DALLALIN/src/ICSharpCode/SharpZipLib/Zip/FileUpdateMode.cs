namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines commands to be carried out when updating a zip file.
	/// </summary>
	public enum FileUpdateMode : int
	{
		///<summary>
		///Perform all updates on temporary files ensuring that the original file is safe.
		///</summary>
		Safe = 0,
		///<summary>
		///Update the archive directly, which is faster but less safe;
		///</summary>
		Direct = 1,
	}
}
