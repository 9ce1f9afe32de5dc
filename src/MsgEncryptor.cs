/*
 * Encrypts and decrypts whole message buffers with one AES instance whose key and IV are set in
 * the constructor. Each call makes a new transform and handles the buffer in a single final block.
 */
using System.Security.Cryptography;
using System.Text;

public class MsgEncryptor
{
	public static MsgEncryptor sington { get { return Sington<MsgEncryptor>.instance; } }
	
	private Aes aes = null;

	public MsgEncryptor()
	{
		aes = Aes.Create();
		aes.Key = Encoding.ASCII.GetBytes ("YOUR_AES_KEY_PLACEHOLDER_32BYTES");
		aes.IV = Encoding.ASCII.GetBytes ("YOUR_IV_16_BYTES");
	}

	public byte[] Encrypt (byte[] buffer)
	{
		using (var encrypter = aes.CreateEncryptor()){
			return encrypter.TransformFinalBlock (buffer, 0, buffer.Length);
		}
	}

	public byte[] Decrypt (byte[] buffer)
	{
		using (var decrypter = aes.CreateDecryptor())
		{
			return decrypter.TransformFinalBlock (buffer, 0, buffer.Length);
		}
	}
}
