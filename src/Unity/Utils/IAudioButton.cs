using UnityEngine.UI;

namespace Unity.Utils
{
    /// <summary>
    /// The click sound of a button; in manual mode the button itself says when to play it.
    /// </summary>
    public interface IAudioButton
    {
        void Play(Selectable button, bool enabled);
        void Manual(bool manual);
    }
}
