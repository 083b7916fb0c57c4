/*
 * Picks a camera-movement state from the count of entries in Info, using that same count as the
 * state hash. One, two or three map to the matching finger mover.
 */
namespace Unity.GameEngine.MouseInput
{

public class TouchCameraMover : CameraMover
{
		public TouchCameraMover( ICameraController cameraController ) : base( cameraController )
		{
		}

		#region implemented abstract members of CameraMover
		protected override int StateHash()
		{
		        return Info.Count;
		}
		#endregion

		#region implemented abstract members of CameraMover

		protected override ICameraMoverState CreateState(int count)
		{
		        switch (count)
		        {
		               case 1:
		                       return new CameraMoverOneFinger(Info);
		               case 2:
		                       return new CameraMoverTwoFinger(Info);
				case 3:
				       return new CameraMoverThreeFinger(Info);
		               // Any other count, including zero, gets no mover and yields null.
		               default:
		                       return null;
		        }
		}
		#endregion
	}
}
