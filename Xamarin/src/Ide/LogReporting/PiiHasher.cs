using System.Security.Cryptography;
using System.Text;

namespace Xamarin.Ide.LogReporting
{
	/// <summary>
	/// One-way hash for data that could identify a person.
	/// </summary>
	static class PiiHasher
	{
		public static string HashPii (string data)
		{
			using (var sha = SHA256.Create ()) {
				var hash = sha.ComputeHash (Encoding.UTF8.GetBytes (data));
				var sb = new StringBuilder (hash.Length * 2);
				foreach (var b in hash)
					sb.Append (b.ToString ("x2"));
				return sb.ToString ();
			}
		}
	}
}
