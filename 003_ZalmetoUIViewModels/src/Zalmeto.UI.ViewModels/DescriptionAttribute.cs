/*
 * Attaches a text description to a code element, with an empty-text Default instance; EnumHelper
 * reads it from enum fields through its Description property.
 */
using System;

namespace Zalmeto.UI.ViewModels
{
	public class DescriptionAttribute : Attribute
	{
		public static readonly DescriptionAttribute Default =
			new DescriptionAttribute();

		private string description;

		public DescriptionAttribute()
			: this(string.Empty)
		{ }

		public DescriptionAttribute(string description)
		{
			this.description = description;
		}

		/// <summary>
		/// Virtual so a subclass can supply the text another way; Equals and GetHashCode go through
		/// this property, so they follow any override.
		/// </summary>
		public virtual string Description
		{
			get { return DescriptionValue; }
		}

		protected string DescriptionValue
		{
			get { return description; }
			set { this.description = value; }
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			DescriptionAttribute other = obj as DescriptionAttribute;
			return
				(other != null) &&
				(other.Description == Description);
		}

		public override int GetHashCode()
		{
			return Description.GetHashCode();
		}


	}

}
