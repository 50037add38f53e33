using System;

namespace Brivivio.foundation
{
	public static class sydanoTypes
	{
		public static bool areCompatibles(Type aType1, Type aType2)
		{
			// Looks one BaseType level up only, so a grandparent does not match, while any two
			// classes deriving directly from object do.
			return aType1.BaseType == aType2.BaseType || aType1 == aType2 || aType1.BaseType == aType2 || aType1 == aType2.BaseType;
		}
	}
}
