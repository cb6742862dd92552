/*
 * Computes MD5 and SHA-256 digests of byte arrays, strings and whole files and turns them into
 * text. A CRC instance hashes its Source with MD5 each time Source is assigned and exposes the
 * result as uppercase hex through Hash, while the static helpers hash on demand. String inputs
 * pass through the nested ByteStringConvertor as UTF-8 bytes and their digests come back as
 * Base64, so the same input gives hex from Hash but Base64 from GetMD5Hash(string).
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;

namespace MessageViewer.Helpers {
	public class CRC {
		private MD5 md5 = MD5.Create();
		private string _hash = null;
		private byte[] _source = null;

		public byte[] Source {
			get { return _source; }
			set { 
				_source = value; 
				_Calculate(); 
			}
		}

		public string Hash {
			get { return _hash; }
		}

		/// <summary>
		/// Reads the whole file into one buffer sized from the stream length and assigns it to
		/// Source, which runs the MD5 calculation before the stream closes.
		/// </summary>
		public static CRC CreateFromFile(string path) {
			CRC x = new CRC();
			using(FileStream s = File.OpenRead(path)) {
				byte[] buff = new byte[s.Length];
				s.Read(buff, 0, (int)s.Length);
				x.Source = buff;
			}
			return x;
		}

		/// <summary>
		/// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF" and an empty
		/// array gives an empty string.
		/// </summary>
		public static string ArrayToString(byte[] array) {
			string r = "";
			foreach(byte b in array)
				r += b.ToString("X2");
			return r;
		}

		/// <summary>
		/// A null source leaves _hash as it was, so clearing Source keeps the previous Hash.
		/// </summary>
		private void _Calculate() {
			if(_source != null)
				_hash = ArrayToString(md5.ComputeHash(_source));
		}

		public static string GetSHA256Hash(string s) {
			byte[] buffer = ByteStringConvertor.ToByteArray(s);
			byte[] hash = GetSHA256Hash(buffer);
			string base64 = ByteStringConvertor.ToBase64(hash);
			return base64;
		}

		public static string GetMD5Hash(string s) {
			byte[] buffer = ByteStringConvertor.ToByteArray(s);
			byte[] hash = GetMD5Hash(buffer);
			string base64 = ByteStringConvertor.ToBase64(hash);
			return base64;
		}

		/// <summary>
		/// Returns a SHA-256 Hash of the input byte array
		/// </summary>
		public static byte[] GetSHA256Hash(byte[] ByteArray) {
			SHA256 sha256 = SHA256.Create();
			sha256.ComputeHash(ByteArray);
			return sha256.Hash;
		}

		public static byte[] GetMD5Hash(byte[] ByteArray) {
			MD5 md5 = MD5.Create();
			md5.ComputeHash(ByteArray);
			return md5.Hash;
		}

		public static byte[] GetSHA256HashOfFile(string filePath) {
			byte[] buffer = null;
			using(FileStream s = File.OpenRead(filePath)) {
				byte[] buff = new byte[s.Length];
				s.Read(buff, 0, (int)s.Length);
				buffer = GetSHA256Hash(buff);
			}
			return buffer;
		}

		public static byte[] GetMD5HashOfFile(string filePath) {
			byte[] buffer = null;
			using(FileStream s = File.OpenRead(filePath)) {
				byte[] buff = new byte[s.Length];
				s.Read(buff, 0, (int)s.Length);
				buffer = GetMD5Hash(buff);
			}
			return buffer;
		}

		public static string GetNowTimeHashString() {
			// The formatted text changes once per second, so calls within the same second return
			// the same hex digest.
			string data = string.Format("NOWTIME_IS_{0:yyyy.MM.dd_HH.mm.ss}_ГЫГЫ_:)))", DateTime.Now);
			byte[] buffer = ByteStringConvertor.ToByteArray(data);
			byte[] hash = GetMD5Hash(buffer);
			StringBuilder sb = new StringBuilder();
			foreach(byte b in hash)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}
		public static class ByteStringConvertor {
			public static byte[] ToByteArray(string textdata) {
				UTF8Encoding utf8 = new UTF8Encoding();
				return utf8.GetBytes(textdata);
			}

			public static string ToString(byte[] data) {
				return ToString(data, data.Length);
			}

			public static string ToString(byte[] data, int dataLength) {
				UTF8Encoding utf8 = new UTF8Encoding();
				return utf8.GetString(data, 0, dataLength);
			}

			public static string ToBase64(byte[] data) {
				return Convert.ToBase64String(data);
			}

			public static byte[] FromBase64(string base64string) {
				return Convert.FromBase64String(base64string);
			}
		}
	}
}
