/*
 * Thrown when a package file name does not fit its expected form.
 */
using System;

namespace Xamarin.Components.Packaging
{
	[Serializable]
	public class InvalidPackageException : Exception
	{
		public InvalidPackageException (string message) : base (message)
		{
		}
	}
}
