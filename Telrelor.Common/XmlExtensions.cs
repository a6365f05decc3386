/*
 * Reads a typed setting from the first matching descendant, falling back to the default when
 * absent or unconvertible.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Telrelor.Common
{
	public static class XmlExtensions
	{
		public static T Read<T>(this XElement xe, string option, T defaultValue)
		{
			// A missing option yields the default's text.
			var val = xe.Descendants(option).DefaultIfEmpty(new XElement(option, defaultValue)).First().Value;
			if (typeof(T) == typeof(bool))
			{
				bool result;
				if (bool.TryParse(val, out result))
				{
					val = result.ToString();
				}
				else if (val != "")
				{
					int number;
					if (int.TryParse(val, out number))
					{
						// Integers count as true only when 1 or more; "-2" gives false.
						val = (number >= 1).ToString();
					}
				}
				else
				{
					val = false.ToString();
				}
			}
			try
			{
				return (T)Convert.ChangeType(val, typeof(T));
			}
			catch (Exception e)
			{
				return defaultValue;
			}
		}
	}
}
