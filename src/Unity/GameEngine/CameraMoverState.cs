/*
 * Base camera mover state with no-op Update and Release. It reports MovingState as true, and the
 * derived states override what they need.
 */
namespace Unity.GameEngine
{
    internal class CameraMoverState : ICameraMoverState
    {
        public CameraMoverState()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Release()
        {
        }

        public virtual bool MovingState
        {
            get
            {
                return true;
            }
        }
    }
}
