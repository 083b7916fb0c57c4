/*
 * Extension helpers that call SetAuto, UnsetAuto or CalcID on GlobalParam array elements, SetAuto
 * on only the first count, the others on all.
 */
namespace Shaders.Params
{
	public static class GlobalParamExtension
	{
		/// <summary>
		/// Pushes the getter values of the first count params.
		/// </summary>
		public static void SetAuto(this GlobalParam[] parameters, int count)
		{
			// A count above the array's length throws IndexOutOfRangeException.
			for (int i = 0; i < count; i++)
			{
				parameters[i].SetAuto();
			}
		}

		public static void UnsetAuto(this GlobalParam[] parameters)
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				parameters[i].UnsetAuto();
			}
		}

		public static void CalcIDs(this GlobalParam[] parameters)
		{
			for (int i = 0; i < parameters.Length; i++)
			{
				parameters[i].CalcID();
			}
		}
	}
}
