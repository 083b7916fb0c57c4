/*
 * RunFireworks creates one firework per entry in Points, adds DestroyWhenParticleDone to each and
 * parents it to that point.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
  public class HqFireworksScript : MonoBehaviour 
  {
    public GameObject FireworkPrefab;
    public Transform[] Points;

    public void RunFireworks()
    {
      for (int i = 0; i < Points.Length; i++)
      {
        var go = Instantiate(FireworkPrefab);
        go.AddComponent<DestroyWhenParticleDone>();
        go.transform.localPosition = Vector3.zero;
        // Passing false keeps the zero local position, so the firework sits exactly on the point.
        go.transform.SetParent(Points[i], false);
      }
    }
  }
}
