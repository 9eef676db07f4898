/*
 * Generates a validation key and a decryption key as uppercase hexadecimal strings filled from a
 * cryptographic random number source. By default they are 128 and 48 characters long, and a null
 * length argument falls back to the matching default.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace LormeVexServer.Install.Common
{
	public class UniqueMachineKey
	{
		private const int _validationLenght = 128;
		private const int _decryptionLenght = 48;

		public string ValidationKey { get; private set; }
		public string DecryptionKey { get; private set; }

		public UniqueMachineKey()
		{
			ValidationKey = generateKey(_validationLenght);
			DecryptionKey = generateKey(_decryptionLenght);
		}

		public UniqueMachineKey(int? validationLenght, int? decryptionLenght)
		{
			ValidationKey = generateKey( validationLenght.HasValue ? validationLenght.Value : _validationLenght );
			DecryptionKey = generateKey( decryptionLenght.HasValue ? decryptionLenght.Value : _decryptionLenght );
		}

		private string generateKey(int lenght)
		{
			// The length counts hex characters and each byte yields two, so an odd length rounds
			// down: 49 gives 24 bytes, which is 48 characters.
			byte[] buff = new byte[lenght / 2];

			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetBytes(buff);

			StringBuilder sb = new StringBuilder(lenght);

			for (int i = 0; i < buff.Length; i++)
			{
				// The "X2" format pads each byte to two uppercase digits, so 0x0A becomes "0A".
				sb.Append(String.Format("{0:X2}", buff[i]));
			}

			return sb.ToString();
    }
  }
}
