/*
 * Hashes text with an optional suffix into a 32-character lowercase hex MD5 digest.
 * EncryptedPlayerId applies it once to the device identifier and a fixed suffix, caching the
 * result on the shared instance.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;

public class PeggleUtil
{
	private static PeggleUtil instance = null;
	private const string defaultSalt = "-peggle-blast";
	private string defaultMd5Summ;

	public PeggleUtil ()
	{
		
	}

	public static PeggleUtil Instance {
		get {
			// Created on the first read of Instance, and later reads return the same object.
			if (instance == null) {
				instance = new PeggleUtil ();
			}
			return instance;
		}
	}

	public string Md5Sum (string strToEncrypt, string saltStr = "")
	{
		// The salt is appended rather than prepended, so Md5Sum("a", "b") hashes the same bytes as
		// Md5Sum("ab").
		string s = strToEncrypt + saltStr;

		// First we need to convert the string into bytes, which
		// means using a text encoder.
		UTF8Encoding ue = new UTF8Encoding ();
		byte[] bytes = ue.GetBytes (s);

		// Next, we need to create an instance of the MD5CryptoServiceProvider
		// class by using its constructor.
		using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider ()) {
			// Next we need to call the ComputeHash method which converts the byte
			// array into a new byte array which is the MD5 hash. Note that the
			// array returned is actually 16 elements. Since we want the hex code
			// of the hash we're going to just grab the ToString of each element,
			// which will result in the hex value, which we're going to build into
			// a string.
			byte[] hashBytes = md5.ComputeHash (bytes);

			string hashStr = string.Empty;
			for (int i = 0; i < hashBytes.Length; i++) {
				// Each byte becomes two lowercase hex digits: 0x0a formats as "a" and is padded to
				// "0a".
				hashStr += Convert.ToString (hashBytes [i], 16).PadLeft (2, '0');
			}
			
			// And now we'll send back the final MD5 hashed string.
			return hashStr.PadLeft (32, '0');
		}
	}

	public string EncryptedPlayerId {
		get {
			// Only the first read hashes the device identifier, and later reads reuse the cached
			// digest.
			if(defaultMd5Summ == null)
			{
				defaultMd5Summ = Md5Sum(SystemInfo.deviceUniqueIdentifier, defaultSalt);
			}

			return defaultMd5Summ;
		}
	}
}
