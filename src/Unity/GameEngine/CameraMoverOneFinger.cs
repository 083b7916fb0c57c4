/*
 * Single-finger camera state: every update pans by the fingers' averaged movement.
 */
namespace Unity.GameEngine
{
	internal class CameraMoverOneFinger : CameraMoverState
	{
		private readonly CameraMoverInfo _info;

		public CameraMoverOneFinger(CameraMoverInfo info)
		{
			_info = info;
		}

		public override void Update()
		{
			_info.MoveByDelta();
		}
	}
}
