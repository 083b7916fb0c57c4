/*
 * Mouse-driven camera mover: static helpers turn scroll and drag into camera controller moves, and
 * the state picker builds a mover state from a bit mask of active input ids.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    public class MouseCameraMover : CameraMover
    {
        public MouseCameraMover(ICameraController cameraController) : base(cameraController)
        {
        }

        public static void Zoom(ICameraController cameraController, float scroll)
        {
            // Zoom distance scales with screen height: a scroll of 1 on a 1080-pixel screen asks
            // for a move of -54 on the third axis.
            cameraController.UserMoveCamera(0, 0, -Screen.height * scroll * 0.05f, 0, 0, false);
        }

        public static void Move(ICameraController cameraController, float worldDx, float worldDz)
        {
            cameraController.UserMoveCamera(worldDx, worldDz, 0, 0, 0, false);
        }

        protected override int StateHash()
        {
            var bits = 0;
            for (var index = 0; index != Info.Count; index++)
            {
                // Each entry sets the bit at its Id, so ids 0 and 1 together give mask 3.
                bits = bits | (1 << Info[index].Id);
            }
            return bits;
        }

        protected override ICameraMoverState CreateState(int mask)
        {
            // Mask 6 covers ids 1 and 2, which win over id 0; a mask with none of these bits
            // yields null.
            if ((mask & 6) != 0)
            {
                return new CameraMoverRightMouse(Info);
            }
            if ((mask & 1) != 0)
            {
                return new CameraMoverOneFinger(Info);
            }
            return null;
        }
    }
}
