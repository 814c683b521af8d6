/*
 * Defines three sealed attributes that each store one string from the constructor and expose it
 * through a lowercase read-write property. AttributeUsage limits each of them to the assembly, and
 * AllowMultiple keeps its default of false, so each can appear only once per assembly.
 */
#region Using directives

using System;

#endregion

namespace ZalmeLio
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class AssemblyMandatoryAttribute : Attribute
	{
		private string _mandatory;

		/// <summary>
		/// Because the property has a setter, a named argument in the attribute usage can replace
		/// the value given to the constructor.
		/// </summary>
		public string mandatory
		{
			get { return _mandatory; }
			set	{_mandatory = value;}
		}

		public AssemblyMandatoryAttribute(string mandatory)
		{  
			_mandatory = mandatory;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class AssemblyCategoryAttribute : Attribute
	{
		private string _category;

		public string category
		{
			get { return _category; }
			set	{_category = value;}
		}

		public AssemblyCategoryAttribute(string category)
		{  
			_category = category;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class AssemblyPlatformAttribute : Attribute
	{
		private string _platform;

		public string platform
		{
			get { return _platform; }
			set	{ _platform = value; }
		}

		public AssemblyPlatformAttribute(string platform)
		{  
			_platform = platform;
		}
	}
}
