/*
 * Validation and random-password helpers; each password character is drawn from a fixed alphabet
 * by a cryptographic generator.
 */
namespace TWS_Constants
{
	using System.Net.Mail;
	using System.Security.Cryptography;

	public static class CTools
	{
		public static bool IsValidEmail(string email)
		{
			// Comparing Address with the input rejects text that parses only with extra parts,
			// such as a display name or angle brackets around the address.
			return MailAddress.TryCreate(email, out var address) && address.Address == email;
		}

		public static string GeneratePassword(int length)
		{
			return RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", length);
		}
	}
}
