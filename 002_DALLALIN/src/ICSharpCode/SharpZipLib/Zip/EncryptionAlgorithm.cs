namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines the encryption algorithms available as
	/// used for Aes encryption in Zip files.
	/// </summary>
	public enum EncryptionAlgorithm : int
	{
		///<summary>
		///No encryption has been used.
		///</summary>
		None = 0,
		///<summary><c>PKWARE</c> encryption has been used.</summary>
		PkzipClassic = 1,
		///<summary>Unassigned.</summary>
		Des = 0x6601,
		///<summary>Unassigned.</summary>
		RC2 = 0x6602,
		///<summary>Unassigned.</summary>
		TripleDes168 = 0x6603,
		///<summary>Unassigned.</summary>
		TripleDes112 = 0x6609,
		///<summary>AES 128</summary>
		Aes128 = 0x660e,
		///<summary>AES 192</summary>
		Aes192 = 0x660f,
		///<summary>AES 256</summary>
		Aes256 = 0x6610,
		///<summary>Unassigned.</summary>
		RC2Corrected = 0x6702,
		///<summary>Unassigned.</summary>
		Blowfish = 0x6720,
		///<summary>Unassigned.</summary>
		Twofish = 0x6721,
		///<summary>Unassigned.</summary>
		RC4 = 0x6801,
		///<summary>Unknown algorithm</summary>
		Unknown = 0xffff
	}
}
