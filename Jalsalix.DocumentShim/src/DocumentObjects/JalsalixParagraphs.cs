namespace Jalsalix.DocumentShim.DocumentObjects
{
	using System.Collections.Generic;

	/// <summary>
	/// Equality compares the items in order. It relies on JalsalixParagraph.Equals, which is not
	/// overridden, so items must be the same instances to count as equal.
	/// </summary>
	public class JalsalixParagraphs : List<JalsalixParagraph>
	{
		public override bool Equals(object obj)
		{
			if (!(obj is JalsalixParagraphs))
			{
				return false;
			}

			var compareTo = (JalsalixParagraphs)obj;
			if (compareTo.Count != this.Count)
			{
				return false;
			}
			for (var i = 0; i < this.Count; i++)
			{
				if (!this[i].Equals(compareTo[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The hash is still per instance, so two lists that are Equal can hash differently. Avoid
		/// using these as dictionary or set keys.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
