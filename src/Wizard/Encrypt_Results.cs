/*
 * Results page for encryption; it uses Base_Results for FileData_Encrypt unchanged.
 */
namespace CryptoClient.Wizard
{
	internal class Encrypt_Results : Base_Results<FileData_Encrypt>
	{
	}
}
