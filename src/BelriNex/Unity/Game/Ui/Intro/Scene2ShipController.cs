/*
 * Receives the second scene ship's animation events: the end event is forwarded to
 * MainIntroController to finish the intro, and Explode switches on every explosion object.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Intro
{
    public class Scene2ShipController : MonoBehaviour
    {
        public MainIntroController MainController;
        public GameObject[] ExplosionObjects;

        public void OnEndAnimation()
        {
            MainController.EndScene2Animation();
        }

        public void Explode()
        {
            for (var i = 0; i < ExplosionObjects.Length; i++)
            {
                ExplosionObjects[i].SetActive(true);
            }
        }
    }
}    
