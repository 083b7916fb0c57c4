/*
 * Value type for one pointer sample: finger id, position, phase and whether the mouse produced it.
 */
namespace Unity.GameEngine
{
    public struct Touch
    {
        public int Finger;
        public UnityEngine.Vector2 Position;
        public UnityEngine.TouchPhase Phase;
        public bool ItsMouse;

        public override string ToString()
        {
            // Doubled braces emit literal braces, giving text like {0,(1.0, 2.0),Began,mouse}.
            return string.Format("{{{0},{1},{2}{3}}}", Finger, Position, Phase, ItsMouse ? ",mouse" : string.Empty);
        }
    }
}
