/*
 * Drives editor inspector buttons the way the inspector does: it reads the ButtonAttribute on a
 * named field and invokes the method that attribute names. It then checks what each component
 * produced: listed asset dependencies, a mesh copy saved as an asset, a line mesh saved under its
 * object's name, and the loading layer's switch between two image roots. Assets are written under
 * Assets/ through AssetDatabase, and scene objects are destroyed at the end of each test.
 */
using System.Collections.Generic;
using System.Reflection;
using BelriNex.Unity.Game.Ui;
using MeshGenerate.LineRender;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Components
{
    public class EditorButtonTests
    {
        // The inspector's button on the field: it calls the method the field's Button names.
        static void Press(MonoBehaviour component, string field)
        {
            // GetField and GetMethod with no binding flags find only public members, so a
            // non-public button field or target method makes the lookup return null and the call
            // throws. Invoke is given no arguments, so the target method must take none.
            var button = component.GetType().GetField(field).GetCustomAttribute<ButtonAttribute>();
            component.GetType().GetMethod(button.MethodName).Invoke(component, null);
        }

        [Fact]
        public void FindDependentListsWhatTheSourcesReferenceAndRecursiveGoesOnThroughIt()
        {
            var texture = new Texture2D(1, 1);
            var material = new Material((Shader)null) { mainTexture = texture };
            var prefab = new GameObject("rock");
            new GameObject("moss").transform.SetParent(prefab.transform);
            prefab.transform.GetChild(0).gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            // The dependency chain runs prefab → child renderer → material → texture, and each is
            // registered as an asset before the listing runs.
            AssetDatabase.CreateAsset(texture, "Assets/moss.png");
            AssetDatabase.CreateAsset(material, "Assets/moss.mat");
            AssetDatabase.CreateAsset(prefab, "Assets/rock.prefab");
            var list = new GameObject("list").AddComponent<ListDependent>();
            list.sourceAssets = new List<Object> { prefab };

            Press(list, "doListBtn");
            // A plain search yields only the material the prefab references directly. With
            // recursiveSearch the material's texture follows it in the list.
            Assert.Equal(new Object[] { material }, list.dependent);
            list.recursiveSearch = true;
            Press(list, "doListBtn");
            Assert.Equal(new Object[] { material, texture }, list.dependent);
            Object.DestroyImmediate(list.gameObject);
            Object.DestroyImmediate(prefab);
        }

        [Fact]
        public void SaveMeshToAssetSavesACopyOfTheFiltersMeshUnderItsName()
        {
            var saver = new GameObject("saver").AddComponent<SaveMeshToAsset_Comp>();
            saver.meshFilter = saver.gameObject.AddComponent<MeshFilter>();
            saver.meshFilter.sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right } };
            saver.assetName = "tri";

            Press(saver, "generateAssetBtn");

            // The saved asset path is "Assets/" + assetName + ".asset". The asset is a separate
            // mesh object from the filter's, but it has the same vertices.
            Assert.Same(saver.resultingAsset, AssetDatabase.LoadMainAssetAtPath("Assets/tri.asset"));
            Assert.NotSame(saver.meshFilter.sharedMesh, saver.resultingAsset);
            Assert.Equal(saver.meshFilter.sharedMesh.vertices, saver.resultingAsset.vertices);
            Object.DestroyImmediate(saver.gameObject);
        }

        [Fact]
        public void ALineRendersSaveButtonSavesItsGeneratedMeshUnderTheObjectsName()
        {
            var line = new GameObject("rope").AddComponent<SingleSegmentLineRender>();
            line.EndPosition = new Vector3(0f, 2f, 0f);
            line.SpecialValueGraph = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            line.CombinedGradient = new Gradient();
            // GenerateMesh runs first so the MeshFilter holds a mesh before the button saves it.
            // The file name comes from the GameObject name, giving Assets/rope.asset.
            line.GenerateMesh();

            Press(line, "saveBtn");

            var asset = (Mesh)AssetDatabase.LoadMainAssetAtPath("Assets/rope.asset");
            Assert.Equal(line.GetComponent<MeshFilter>().sharedMesh.triangles, asset.triangles);
            Object.DestroyImmediate(line.gameObject);
        }

        [Fact]
        public void TheLoadingLayersButtonsShowEitherTheWebOrTheRegularImages()
        {
            var go = new GameObject("loading");
            // The object stays inactive so Unity runs none of the layer's Awake or OnEnable before
            // both roots are assigned.
            go.SetActive(false);
            var layer = go.AddComponent<FirstLoadingLayer>();
            layer.WebImagesRoot = new GameObject("web");
            layer.RegularImagesRoot = new GameObject("regular");

            // Each button activates one root and deactivates the other. The roots are separate
            // objects, not children, so each is destroyed on its own.
            Press(layer, "WebImages");
            Assert.True(layer.WebImagesRoot.activeSelf);
            Assert.False(layer.RegularImagesRoot.activeSelf);
            Press(layer, "RegularImages");
            Assert.False(layer.WebImagesRoot.activeSelf);
            Assert.True(layer.RegularImagesRoot.activeSelf);
            Object.DestroyImmediate(layer.WebImagesRoot);
            Object.DestroyImmediate(layer.RegularImagesRoot);
            Object.DestroyImmediate(go);
        }
    }
}
