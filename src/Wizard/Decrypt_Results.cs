
namespace CryptoClient.Wizard
{
	/// <summary>
	/// Uses the shared results page unchanged for decryption tasks.
	/// </summary>
	internal class Decrypt_Results : Base_Results<FileData_Decrypt>
	{
	}
}
