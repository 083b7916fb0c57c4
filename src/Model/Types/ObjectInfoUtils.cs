/*
 * Extension treating a null info, or an info with an invalid Id, as invalid.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using Random = Common.Nexus.Random;

namespace Model.Types
{
	public static class ObjectInfoUtils
	{
		public static bool Valid(this IObjectInfo info)
		{
			return info != null && info.Id.Valid;
		}
	}

}
