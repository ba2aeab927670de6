using System;
using System.Text;

namespace Galranex.Internet
{
	public static class EncDec
	{
		private const string ttkey = 
			"T3ZlciB0aGUgaGlsbHMgYW5kIGZhciBhd2F5LCBUZWxldHViYmllcyBjb21lIHRvIHBsYXk=";
		
		/// <summary>
		/// This function decrypts a string. Can be used in all .Net implementations
		/// </summary>
		/// <param name="s">The encrypted string. Must be in Base64</param>
		public static string Decrypt(string s)
		{
			// decode the data we receive
			byte[] encdata = Convert.FromBase64String(s);

			// get key
			byte[] key =  System.Text.Encoding.ASCII.GetBytes(ttkey);
			
			// zc is what we return
			string zc = "";
		    
			// find the shortest of the two strings
			int l = encdata.Length;
			// Output stops at the key length; input beyond it is dropped.
			if (key.Length < l) l = key.Length;
		    
			// go through all characters in the shortest string of the two
			for (int j = 0; j < l; j++)
			{
				// XOR is its own inverse, so Decrypt(Encrypt(s)) returns s for ASCII s no longer
				// than the key.
				zc += ((char) (encdata[j] ^ key[j])).ToString();
			}

			return zc;
		}
		
		/// <summary>
		/// This function encrypts a string. Can be used in all .Net implementations
		/// </summary>
		/// <param name="s">The string to encrypt.</param>
		public static string Encrypt(string s)
		{
			// encode the data we receive
			byte[] data = System.Text.Encoding.ASCII.GetBytes(s);

			// get key
			byte[] key =  System.Text.Encoding.ASCII.GetBytes(ttkey);
			
			// zc is what we return
			string zc = "";
		    
			// find the shortest of the two strings
			int l = data.Length;
			if (key.Length < l) l = key.Length;
		    
			// go through all characters in the shortest string of the two
			for (int j = 0; j < l; j++)
			{
				zc += ((char) (data[j] ^ key[j])).ToString();
			}

			// ASCII bytes XORed with ASCII key bytes stay below 128, so this step loses nothing;
			// non-ASCII input already became '?' in GetBytes.
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(zc));
		}
	}
}
