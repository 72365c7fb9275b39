/*
 * Platforms a component can target, matched against manifest framework values.
 */
namespace Xamarin.Components
{
	public enum ComponentTarget
	{
		iOS,
		Android,
		Mobile,
		WinPhone_7_0,
		WinPhone_7_1,
		WinPhone_8_0,
		WinPhone_8_1,
		iOS_Unified,
		Mac_Unified,
	}
}
