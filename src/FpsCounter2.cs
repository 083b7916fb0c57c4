/*
 * Writes the one-second frame rate from a GameEngine FpsCounter into a Text each frame. If no Text
 * is assigned, it uses one on the same GameObject, and it skips updates while none is found.
 */
using Common.Nexus;
using UnityEngine;
using UnityEngine.UI;

public class FpsCounter2 : MonoBehaviour
{
    public Text FpsText;

    readonly Unity.GameEngine.FpsCounter _fpsCounter = new Unity.GameEngine.FpsCounter();

    public void Start()
    {
        if (FpsText == null)
        {
            FpsText = GetComponent<Text>();
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (FpsText != null)
        {
            FpsText.text = _fpsCounter.Tick();
        }
    }
}
