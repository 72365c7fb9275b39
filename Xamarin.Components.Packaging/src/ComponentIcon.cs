/*
 * Describes one package icon: its size, whether it is retina, and its zip path.
 */
using System;

namespace Xamarin.Components.Packaging
{
	[Serializable]
	public class ComponentIcon
	{
		public int Size { get; set; }
		public bool Retina { get; set; }
		public string ZipFilePath { get; set; }
	}
}
