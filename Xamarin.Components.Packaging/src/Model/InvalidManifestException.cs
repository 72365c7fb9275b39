/*
 * Thrown by manifest parsing for malformed XML, missing values or invalid values.
 */
using System;

namespace Xamarin.Components.Packaging.Model
{
	[Serializable]
	public class InvalidManifestException : Exception
	{
		public InvalidManifestException (string message) : base (message)
		{
		}
	}
}
