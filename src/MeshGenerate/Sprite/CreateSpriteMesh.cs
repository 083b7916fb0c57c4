/*
 * Component whose CreateMesh builds a sprite mesh on this GameObject through SpriteMesh, using the
 * Inspector's Mode, Size, Rotation and Color.
 */
using UnityEngine;
using WELVALIO.Extensions;

namespace MeshGenerate.Sprite
{
    [AddComponentMenu("Mesh Generators/Create Sprite")]
    public class CreateSpriteMesh : MonoBehaviour
    {
        public const string DefaultMeshName = "sprite";
        [Range(-360f, 360f)]
        public float Rotation = 0f;
        public SpriteMesh.SpriteMode Mode = SpriteMesh.SpriteMode.Octagon8;
        public float Size = 1f;
        public Color Color = Color.white;

        public void CreateMesh()
        {
            var meshGenerator           = new SpriteMesh()
            {
                Mode                    = Mode,
                GameObject              = gameObject,
                DefaultMeshName         = DefaultMeshName
            };

                 // A new mesh named by DefaultMeshName is assigned before building. The shape is
                 // then created, and size with rotation and then color are applied in that order.
                 meshGenerator.Mesh     = meshGenerator.NewMesh();

                 meshGenerator.CreateSpriteMesh();
                 meshGenerator.UpdateMesh(Size, Rotation)
                              .UpdateMesh(Color);
        }
    }
}
